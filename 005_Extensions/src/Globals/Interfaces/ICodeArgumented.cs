using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a node that is called with arguments
    /// </summary>
    interface ICodeArgumented : ICodeValueProvider
    {
        /// <summary>
        /// Gets the argument nodes in their order
        /// </summary>
        ICodeValueProvider[] Arguments { get; }

        /// <summary>
        /// Gets the position where a new argument is written
        /// </summary>
        IPosition NextArgument { get; }
    }
}
