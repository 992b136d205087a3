/*
 * Represents a return statement as a code instruction. The constructor takes the returned value
 * provider and the AST node, records the node's start and end through NodeTools, and reuses the
 * node's remove provider. The statement is never static, and its returned type comes from the
 * value provider.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.ExtensionConnectors;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	class CodeReturn : ICodeReturn
	{
		public CodeReturn( ICodeValueProvider value, INodeAST node )
		{
			ReturnValue = value;
			End = NodeTools.NodeEnding( node );
			Start = NodeTools.NodeStart( node );
			Remove = node.Remove;
		}

		private ICodeValueProvider returnValue;
		public ICodeValueProvider ReturnValue { get => returnValue; private set => returnValue = value; }

		public NodeKind Kind { get { return NodeKind.fReturn; } }

		private IPosition end;
		public IPosition End { get => end; private set => end = value; }
		private IPosition start;
		public IPosition Start { get => start; private set => start = value; }
		private RemoveProvider remove;
		public RemoveProvider Remove { get => remove; private set => remove = value; }

		public bool IsStatic { get { return false; } }
		public IType ReturnedType { get { return ReturnValue.ReturnedType; } }
	}
}
