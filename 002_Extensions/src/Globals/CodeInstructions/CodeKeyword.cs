/*
 * Wraps a parsed source node as an ICodeKeyword, copying its text, start and end positions and
 * remove provider once at construction.
 */
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.CodeInstructions
{
    class CodeKeyword : ICodeKeyword
    {
        public CodeKeyword(INodeAST keywordNode)
        {
            // Any node that is not a keyword becomes the keyword "nop".
            if (keywordNode.NodeType == NodeTypes.keyword)
                Keyword = keywordNode.Value;
            else Keyword = "nop";

            End = keywordNode.NodeEnding();
            Start = keywordNode.NodeStart();
            Remove = keywordNode.Remove;
        }

        public string Keyword { get; private set; }
        public NodeKind Kind
        {
            get { return NodeKind.keyword; }
        }
        public RemoveProvider Remove { get; private set; }
        public IPosition End { get; private set; }
        public IPosition Start { get; private set; }
    }
}
