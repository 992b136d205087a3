namespace Extensions.Interpreting.Editations
{
    /// <summary>
    /// A delegate which provides data to write
    /// </summary>
    /// <returns>a delegated data to write</returns>
    delegate object WriteDataProvider();
}
