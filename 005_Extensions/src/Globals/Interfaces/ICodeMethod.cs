using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code method
    /// </summary>
    interface ICodeMethod
    {
        /// <summary>
        /// Gets the local variables of the method
        /// </summary>
        IVariableInfo[] Locals { get; }

        /// <summary>
        /// Gets the first instruction of the method
        /// </summary>
        ICodeInstruction FirstInstruction { get; }
    }
}
