/*
 * Represents converting one value to another type through a given conversion method, positioned by
 * the source node. The result type is passed in rather than derived from the method, and
 * staticness follows the value being converted.
 */
using MEFEditor.ExtensionPoints;
using Extensions.Globals.Interfaces;
using Extensions.Globals.Primitives;

namespace Extensions.Globals.CodeInstructions
{

    class CodeConversion : ICodeConversion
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

        public ICodeValueProvider ToConvert
        { get; private set; }

        public IMethodInfo ConversionMethod
        { get; private set; }

        public IType ReturnedType
        { get; private set; }

        /// <summary>
        /// Read from ToConvert on each access, so a conversion of a static value is itself static.
        /// </summary>
        public bool IsStatic { get { return ToConvert.IsStatic; } }

        public NodeKind Kind { get { return NodeKind.conversion; } }

        public IPosition End
        { get; private set; }

        public IPosition Start
        { get; private set; }

        public RemoveProvider Remove
        { get; private set; }

    }
}
