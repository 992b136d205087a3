using Extensions.Globals.Interfaces;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
    /// <summary>
    /// A node that is not a keyword becomes "nop", so it counts toward the interpreter's empty-loop
    /// limit.
    /// </summary>
    internal class CodeKeyword : ICodeKeyword
    {
        public CodeKeyword(INodeAST keywordNode)
        {
            if (keywordNode.NodeType == NodeTypes.keyword)
                this.Keyword = keywordNode.Value;
            else
                this.Keyword = "nop";
            End = NodeTools.NodeEnding(keywordNode);
            Start = NodeTools.NodeStart(keywordNode);
            Remove = keywordNode.Remove;
        }

        #region NodeStructure

        public string Keyword { get; private set; }

        #endregion
        #region ICodeStatement Members

        public NodeKind Kind { get { return NodeKind.keyword; } }

        #endregion
        #region ICodeNode Members

        public RemoveProvider Remove { get; private set; }

        #endregion

        #region IPositioned Members

        public IPosition End { get; private set; }

        public IPosition Start { get; private set; }

        #endregion
    }
}
