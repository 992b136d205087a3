using EnvDTE;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a synax tree
    /// </summary>
    interface ISynaxTree
    {
        /// <summary>
        /// Gets a code element of the source body
        /// </summary>
        CodeElement SourceElement { get; }

        /// <summary>
        /// Gets a node of abstract syntax tree
        /// </summary>
        INodeAST Node { get; }
    }
}
