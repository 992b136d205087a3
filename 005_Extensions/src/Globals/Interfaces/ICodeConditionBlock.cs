using Extensions.Globals.Primitives;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a conditional block node (if, while, do)
    /// </summary>
    interface ICodeConditionBlock : ICodeStatement
    {
        /// <summary>
        /// Gets the block command: if, while or do
        /// </summary>
        string Command { get; }

        /// <summary>
        /// Gets the condition of the block
        /// </summary>
        ICodeValueProvider Condition { get; }

        /// <summary>
        /// Gets the first instruction of the main branch
        /// </summary>
        ICodeInstruction MainBranch { get; }

        /// <summary>
        /// Gets the first instruction of the else branch, or null
        /// </summary>
        ICodeInstruction ElseBranch { get; }

        /// <summary>
        /// Gets a info of the block
        /// </summary>
        BlockInfo BlockInfo { get; }
    }
}
