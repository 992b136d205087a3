using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for variable info
    /// </summary>
    interface IVariableInfo
    {
        /// <summary>
        /// Gets a name of the variable
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets an indication of the variable constantness
        /// </summary>
        bool IsConstant { get; }

        /// <summary>
        /// Gets a type of the variable
        /// </summary>
        IType VariableType { get; }

        /// <summary>
        /// Gets an array of variable nodes
        /// </summary>
        ICodeVariable[] Variables { get; }
    }
}
