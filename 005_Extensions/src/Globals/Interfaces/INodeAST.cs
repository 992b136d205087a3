using Extensions.Globals.Primitives;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a node of abstract syntax tree
    /// </summary>
    interface INodeAST
    {
        /// <summary>
        /// Gets a type of the node
        /// </summary>
        NodeTypes NodeType { get; }

        /// <summary>
        /// Gets the parent node
        /// </summary>
        INodeAST Parent { get; }

        /// <summary>
        /// Gets the arguments of the node
        /// </summary>
        INodeAST[] Arguments { get; }

        /// <summary>
        /// Gets the child node
        /// </summary>
        INodeAST Child { get; }

        /// <summary>
        /// Gets the subsequence of the node
        /// </summary>
        ISeqAST Subsequence { get; }

        /// <summary>
        /// Gets the indexer of the node
        /// </summary>
        IIndexer Indexer { get; }

        /// <summary>
        /// Gets a string value of the node
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Gets the starting token of the node
        /// </summary>
        IToken StartingToken { get; }

        /// <summary>
        /// Gets the ending token of the node
        /// </summary>
        IToken EndingToken { get; }

        /// <summary>
        /// Gets or sets the removing provider of the node
        /// </summary>
        RemoveProvider Remove { get; set; }
    }
}
