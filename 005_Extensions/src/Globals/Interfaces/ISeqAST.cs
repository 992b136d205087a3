namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a sequence of abstract syntax tree nodes
    /// </summary>
    interface ISeqAST
    {
        /// <summary>
        /// Gets the lines of the sequence
        /// </summary>
        INodeAST[] Lines { get; }

        /// <summary>
        /// Gets the ending token of the sequence
        /// </summary>
        IToken EndingToken { get; }

        /// <summary>
        /// Gets the starting token of the sequence
        /// </summary>
        IToken StartingToken { get; }
    }
}
