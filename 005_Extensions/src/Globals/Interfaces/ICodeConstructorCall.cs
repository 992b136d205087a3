using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a constructor call node
    /// </summary>
    interface ICodeConstructorCall : ICodeArgumented, ICodeStatement
    {
        /// <summary>
        /// Gets the type of the constructed instance
        /// </summary>
        IType ConstructedType { get; }

        /// <summary>
        /// Gets the called constructor
        /// </summary>
        IMethodInfo MethodInfo { get; }
    }
}
