namespace Extensions.ObjectModel
{
    /// <summary>
    /// Stored under "_Reporting" in an aggregate catalog: whether a container has already composed
    /// its parts, and the warning given for a change of its catalogs made after that.
    /// </summary>
    internal class AggregateCatalogReporting
    {
        public bool WasComposed;
        public string AfterComposeError;
    }
}
