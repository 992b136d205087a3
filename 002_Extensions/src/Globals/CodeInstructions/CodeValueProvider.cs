/*
 * Represents a type reference in parsed source as a value node: it always reports IsStatic and the
 * staticClass kind, returns the given type, and takes its span from the node.
 */
using System;
using MEFEditor.ExtensionPoints;
using Extensions.Globals;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	class CodeValueProvider : ICodeValueProvider
	{
		public CodeValueProvider(IType type, INodeAST node)
		{
			// A null type is rejected here, so ReturnedType is never null.
			if( type == null )
				throw new ArgumentNullException("type");
			ReturnedType = type;
			IsStatic = true;
			End = NodeTools.NodeEnding(node);
			Start = NodeTools.NodeStart(node);
			Remove = node.Remove;
		}
		#region ICodeValueProvider Members

		public bool IsStatic { get; private set; }
		public IType ReturnedType { get; private set; }

		#endregion

		#region ICodeNode Members

		public NodeKind Kind
		{
			get { return NodeKind.staticClass; }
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
	}
}
