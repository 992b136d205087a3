namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a node that can stand as a statement of an instruction
    /// </summary>
    interface ICodeStatement : ICodeNode
    {
    }
}
