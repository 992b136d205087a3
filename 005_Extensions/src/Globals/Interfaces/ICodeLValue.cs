using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for an l-value node
    /// </summary>
    interface ICodeLValue : ICodeNode
    {
        /// <summary>
        /// Gets a type of accepted value to the node
        /// </summary>
        IType AcceptedType { get;  }
    }
}
