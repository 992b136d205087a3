using System;
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	/// <summary>
	/// Plain holder for one declared argument: its type, its position and its name.
	/// </summary>
	internal class ArgInfo
	{
		public IType Type;
		public int ArgPos;
		public string Name;

		public ArgInfo(IType type, int argpos, string name)
		{
			Type = type;
			ArgPos = argpos;
			Name = name;
		}
	}

	/// <summary>
	/// Code node for a method argument. Position and remove provider are read from the source node
	/// once, so later changes to that node are not seen here.
	/// </summary>
	internal class CodeArgument : ICodeArgument
	{
		public CodeArgument(ArgInfo info, INodeAST sourceNode)
		{
			Name = info.Name;
			ArgPos = info.ArgPos;
			ReturnedType = info.Type;

			End = NodeTools.NodeEnding(sourceNode);
			Start = NodeTools.NodeStart(sourceNode);
			Remove = sourceNode.Remove;
		}

		#region ICodeArgument Members

		public string Name { get; private set; }
		public int ArgPos { get; private set; }
		public IType ReturnedType { get; private set; }
		public bool IsStatic { get { return false; } }

		/// <summary>
		/// An argument accepts exactly the type it returns.
		/// </summary>
		public IType AcceptedType
		{
			get { return ReturnedType; }
		}

		public NodeKind Kind
		{
			get { return NodeKind.argument; }
		}

		public IPosition End { get; private set; }
		public IPosition Start { get; private set; }
		public RemoveProvider Remove { get; private set; }

		#endregion

	}
}
