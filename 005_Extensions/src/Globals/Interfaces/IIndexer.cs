namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for an indexer
    /// </summary>
    interface IIndexer
    {
        /// <summary>
        /// Gets the indexing argument
        /// </summary>
        INodeAST[] Arguments { get; }
    }
}
