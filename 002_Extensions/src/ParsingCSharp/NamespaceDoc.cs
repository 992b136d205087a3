namespace Extensions.ParsingCSharp
{
    /// <summary>
    /// Information about the namespace
    /// </summary>
    internal class NamespaceDoc
    {
        
    }
}
