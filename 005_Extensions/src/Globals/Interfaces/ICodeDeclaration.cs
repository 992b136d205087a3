namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a variable declaration node
    /// </summary>
    interface ICodeDeclaration : ICodeStatement, ICodeValueProvider, ICodeLValue
    {
        /// <summary>
        /// Gets the info of the declared variable
        /// </summary>
        IVariableInfo VariableInfo { get; }

        /// <summary>
        /// Gets the variable node of the declared name
        /// </summary>
        ICodeVariable Variable { get; }
    }
}
