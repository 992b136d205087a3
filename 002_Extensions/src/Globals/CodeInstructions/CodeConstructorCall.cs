/*
 * Describes a constructor call in parsed source as a node that produces a value. The constructor
 * stores the constructed type, the method info and the arguments. Its span comes from the syntax
 * node alone, and its ReturnedType is the constructed type itself, never static.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	class CodeConstructorCall : ICodeConstructorCall
	{
		public CodeConstructorCall(IType constructorType, IMethodInfo info, ICodeValueProvider[] arguments, INodeAST node)
		{
			ConstructedType = constructorType;
			MethodInfo = info;
			// A null argument array becomes an empty one, so the length test below and its readers
			// always get an array; NextArgument then falls back to the node's ending token.
			Arguments = arguments == null ? new ICodeValueProvider[0] : arguments;
			if (Arguments.Length == 0) NextArgument = node.EndingToken.Position;
			else NextArgument = Arguments[Arguments.Length - 1].End;
			End = NodeTools.NodeEnding(node);
			Start = NodeTools.NodeStart(node);
			Remove = node.Remove;
		}
		#region ICodeArgumented Members

		public ICodeValueProvider[] Arguments { get; private set; }

		#endregion

		#region ICodeConstructorCall Members

		public IType ConstructedType { get; private set; }
		public IMethodInfo MethodInfo { get; private set; }

		#endregion

		#region ICodeValueProvider Members

		public bool IsStatic
		{
			get { return false; }
		}
		public IType ReturnedType
		{
			get { return ConstructedType; }
		}

		#endregion

		#region ICodeNode Members

		public NodeKind Kind
		{
			get { return NodeKind.cCall; }
		}
		public IPosition End
		{
			get; private set;
		}
		public IPosition Start
		{
			get; private set;
		}
		public RemoveProvider Remove { get; private set; }
		#endregion

		#region ICodeArgumented Members

		public IPosition NextArgument
		{
			get; private set;
		}

		#endregion
	}
}
