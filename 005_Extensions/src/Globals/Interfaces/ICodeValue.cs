using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code value node
    /// </summary>
    interface ICodeValue : ICodeValueProvider
    {
        /// <summary>
        /// Gets the instance that this value node provides.
        /// </summary>
        IInstance Instance { get; }
    }
}
