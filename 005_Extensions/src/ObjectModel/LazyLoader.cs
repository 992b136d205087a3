namespace Extensions.ObjectModel
{
    /// <summary>
    /// A delegate for lazy value loading
    /// </summary>
    /// <returns>the loaded value with the metadata</returns>
    delegate ValueWithMetadata LazyLoader();
}
