using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code variable
    /// </summary>
    interface ICodeVariable : ICodeValueProvider, ICodeLValue
    {
        /// <summary>
        /// Gets a variable info of the variable
        /// </summary>
        IVariableInfo VariableInfo { get; }
    }
}
