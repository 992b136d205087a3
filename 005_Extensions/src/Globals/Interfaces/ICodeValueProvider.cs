using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code value provider node
    /// </summary>
    interface ICodeValueProvider : ICodeNode
    {
        /// <summary>
        /// Gets the returned type of a value provider
        /// </summary>
        IType ReturnedType { get; }

        /// <summary>
        /// Gets the indication of static context of the provider
        /// </summary>
        bool IsStatic { get;  }
    }
}
