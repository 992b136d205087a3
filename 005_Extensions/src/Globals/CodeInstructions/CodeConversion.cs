using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{
	/// <summary>
	/// Code node for a conversion call. The returned type comes from the caller, not from the
	/// conversion method.
	/// </summary>
	internal class CodeConversion : ICodeConversion
	{
		public CodeConversion(IType returnedType, ICodeValueProvider toConvert, IMethodInfo conversionMethod, INodeAST sourceNode)
		{
			ToConvert = toConvert;
			ConversionMethod = conversionMethod;
			ReturnedType = returnedType;

			End = NodeTools.NodeEnding(sourceNode);
			Start = NodeTools.NodeStart(sourceNode);
			Remove = sourceNode.Remove;
		}

		#region ICodeConversion Members

		public ICodeValueProvider ToConvert { get; private set; }
		public IMethodInfo ConversionMethod { get; private set; }

		#endregion
		#region ICodeValueProvider Members

		public IType ReturnedType { get; private set; }

		/// <summary>
		/// Taken from the converted value, so toConvert must be non-null before this is read.
		/// </summary>
		public bool IsStatic
		{
			get { return ToConvert.IsStatic; }
		}

		#endregion

		#region ICodeNode Members

		public NodeKind Kind
		{
			get { return NodeKind.conversion; }
		}

		public IPosition End { get; private set; }

		public IPosition Start { get; private set; }
		public RemoveProvider Remove { get; private set; }

		#endregion

	}
}
