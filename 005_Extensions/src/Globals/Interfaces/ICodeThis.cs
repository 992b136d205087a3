namespace Extensions.Globals.Interfaces
{
    /// <summary>
    /// An interface for a node of the this object
    /// </summary>
    interface ICodeThis : ICodeValueProvider
    {
    }
}
