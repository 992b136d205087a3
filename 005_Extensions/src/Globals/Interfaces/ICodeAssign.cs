namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for an assignment node
    /// </summary>
    interface ICodeAssign : ICodeStatement, ICodeValueProvider
    {
        /// <summary>
        /// Gets the node that the value is assigned to
        /// </summary>
        ICodeLValue LValue { get; }

        /// <summary>
        /// Gets the node of the assigned value
        /// </summary>
        ICodeValueProvider ValueProvider { get; }
    }
}
