using Extensions.Globals.Interfaces;

namespace Extensions.Interpreting
{
    /// <summary>
    /// A delegate for conditional instruction call
    /// </summary>
    /// <returns>the new instruction</returns>
    delegate ICodeInstruction ConditionalInstruction();
}
