/*
 * Represents a `this` reference in parsed code. It stores the type and static flag it was created
 * with, takes its removal handler from the AST node, and gets its span from NodeTools: Start
 * includes the whitespace before the node, and End reaches the start of the next token.
 */
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;
using MEFEditor.Parsing;

namespace Extensions.Globals.CodeInstructions
{
    class CodeThis : ICodeThis
    {

        public MEFEditor.ExtensionPoints.IType ReturnedType
        {
            get;
            private set;
        }

        public bool IsStatic
        {
            get;
            private set;
        }

        public NodeKind Kind
        {
            // The kind is fixed, so every instance reports NodeKind.thisObj.
            get { return NodeKind.thisObj; }
        }

        public MEFEditor.ExtensionPoints.IPosition End
        {
            get;
            private set;
        }

        public MEFEditor.ExtensionPoints.IPosition Start
        {
            get;
            private set;
        }


        public RemoveProvider Remove
        {
            get;
            private set;
        }

        public CodeThis(MEFEditor.ExtensionPoints.IType type, bool isStatic, INodeAST node)
        {
            ReturnedType = type;
            IsStatic = isStatic;

            Remove = node.Remove;
            End = NodeTools.NodeEnding(node);
            Start = NodeTools.NodeStart(node);
        }


    }
}
