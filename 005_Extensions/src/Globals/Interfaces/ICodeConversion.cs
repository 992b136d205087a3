using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a conversion node
    /// </summary>
    interface ICodeConversion : ICodeValueProvider
    {
        /// <summary>
        /// Gets the node of the converted value
        /// </summary>
        ICodeValueProvider ToConvert { get; }

        /// <summary>
        /// Gets the conversion method, or null when the value passes unchanged
        /// </summary>
        IMethodInfo ConversionMethod { get; }
    }
}
