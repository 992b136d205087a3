using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a switch block node
    /// </summary>
    interface ISwitchBlock : ICodeStatement, ICodeNode
    {
        /// <summary>
        /// Gets a info of the ending of the block
        /// </summary>
        BlockInfo BlockInfo { get; }

        /// <summary>
        /// Gets the method that decides whether a case matches the switched value. Its matching
        /// rule is not fixed by this interface, so callers should use it instead of assuming plain
        /// equality.
        /// </summary>
        IMethodInfo SwitchPredicate { get; }

        /// <summary>
        /// Gets the switched value
        /// </summary>
        ICodeValueProvider SwitchedValue { get;  }

        /// <summary>
        /// Gets the array of case blocks
        /// </summary>
        CaseBlock[] CaseBlocks { get; }

        /// <summary>
        /// Gets the default block of the switch block
        /// </summary>
        CaseBlock DefaultBlock { get; }
    }
}
