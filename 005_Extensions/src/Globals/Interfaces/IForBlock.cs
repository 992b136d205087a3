using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interfaces for a for block
    /// </summary>
    interface IForBlock : ICodeStatement, ICodeNode
    {
        /// <summary>
        /// Gets a info of block
        /// </summary>
        BlockInfo BlockInfo { get; }

        /// <summary>
        /// Gets the for init statement
        /// </summary>
        ICodeStatement Init { get; }

        /// <summary>
        /// Gets the condition of continuation
        /// </summary>
        ICodeValueProvider Condition { get;  }

        /// <summary>
        /// Gets the increment statement
        /// </summary>
        ICodeStatement Increment { get; }

        /// <summary>
        /// Gets the first instruction of the block
        /// </summary>
        ICodeInstruction FirstInstruction { get; }
    }
}
