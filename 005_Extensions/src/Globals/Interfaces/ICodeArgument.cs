namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a node reading an argument of the interpreted method
    /// </summary>
    interface ICodeArgument : ICodeValueProvider, ICodeLValue
    {
        /// <summary>
        /// Gets the position of the argument in the method's argument list
        /// </summary>
        int ArgPos { get; }
    }
}
