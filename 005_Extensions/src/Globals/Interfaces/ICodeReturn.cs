using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code return node
    /// </summary>
    interface ICodeReturn : ICodeStatement, ICodeValueProvider
    {
        /// <summary>
        /// Gets a return value of the node
        /// </summary>
        ICodeValueProvider ReturnValue { get; }
    }
}
