using Extensions.Globals.Primitives;
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a code instruction
    /// </summary>
    interface ICodeInstruction
    {
        /// <summary>
        /// Gets the statement of the instruction
        /// </summary>
        ICodeStatement Statement { get; }
        
        /// <summary>
        /// Gets the next instruction
        /// </summary>
        ICodeInstruction Next { get; }
    }
}
