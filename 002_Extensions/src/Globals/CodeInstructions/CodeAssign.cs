/*
 * Represents an assignment statement that pairs a target lvalue with the value provider written
 * into it, positioned by the start and end of the assignment node.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
    class CodeAssign : ICodeAssign
    {
        public CodeAssign(ICodeLValue lValue, ICodeValueProvider valueProvider, INodeAST assignNode)
        {
            LValue = lValue;
            ValueProvider = valueProvider;
            End = NodeTools.NodeEnding(assignNode);
            Start = NodeTools.NodeStart(assignNode);
            Remove = assignNode.Remove;
        }

        public ICodeLValue LValue
        { get; private set; }

        public ICodeValueProvider ValueProvider
        { get; private set; }

        /// <summary>
        /// The assignment's type is taken from what the lvalue accepts, not from the type the value
        /// provider returns.
        /// </summary>
        public IType ReturnedType { get { return LValue.AcceptedType; } }

        public bool IsStatic { get { return false; } }

        public NodeKind Kind { get { return NodeKind.assign; } }

        public IPosition End
        { get; private set; }

        public IPosition Start
        { get; private set; }

        public RemoveProvider Remove
        { get; private set; }
    }
}
