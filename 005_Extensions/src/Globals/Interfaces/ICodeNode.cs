using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code node
    /// </summary>
    interface ICodeNode
    {
        /// <summary>
        /// Gets a kind of the node
        /// </summary>
        NodeKind Kind { get; }

        /// <summary>
        /// Gets the removing provider of the node
        /// </summary>
        RemoveProvider Remove { get; }

        /// <summary>
        /// Gets the ending place of the node
        /// </summary>
        IPosition End { get; }

        /// <summary>
        /// Gets a starting place of the node
        /// </summary>
        IPosition Start { get; }
    }
}
