using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a method call node
    /// </summary>
    interface ICodeCall : ICodeArgumented, ICodeStatement
    {
        /// <summary>
        /// Gets the node of the object whose method is called
        /// </summary>
        ICodeValueProvider CalledObject { get; }

        /// <summary>
        /// Gets the called method
        /// </summary>
        IMethodInfo MethodInfo { get; }
    }
}
