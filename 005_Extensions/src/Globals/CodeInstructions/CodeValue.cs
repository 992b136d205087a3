using System;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	/// <summary>
	/// Code node for a literal or computed instance. A null instance is rejected at construction.
	/// </summary>
	internal class CodeValue : ICodeValue
	{
		public CodeValue(IInstance instance, INodeAST sourceNode)
		{
			if (instance == null)
				throw new ArgumentNullException("instance");
			Instance = instance;

			End = NodeTools.NodeEnding(sourceNode);
			Start = NodeTools.NodeStart(sourceNode);
			Remove = sourceNode.Remove;
		}

		#region ICodeValue Members

		public IInstance Instance { get; private set; }
		#endregion
		
		#region ICodeValueProvider Members

		public bool IsStatic
		{
			get { return false; }
		}

		/// <summary>
		/// Read from the instance on each call, so it follows the instance's current type.
		/// </summary>
		public IType ReturnedType
		{
			get { return Instance.Type; }
		}

		#endregion

		#region ICodeNode Members

		public NodeKind Kind
		{
			get { return NodeKind.value; }
		}

		public IPosition End { get; private set; }

		public IPosition Start { get; private set; }
		public RemoveProvider Remove { get; private set; }

		#endregion

	}
}
