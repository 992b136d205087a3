namespace MEFEditor.Analysis
{
    /// <summary>
    /// Marks the namespace <c>MEFEditor.Analysis</c>, which interpreting code imports; the
    /// analysis types themselves are in <c>MEFEditor.ExtensionPoints</c>.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}

namespace MEFEditor.Parsing
{
    /// <summary>
    /// Marks the namespace <c>MEFEditor.Parsing</c>, which parsing code imports; the parsing
    /// types themselves are in <c>MEFEditor.ExtensionPoints</c>.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}

namespace MEFEditor.ExtensionPoints.ObjectModel
{
    /// <summary>
    /// Marks the namespace <c>MEFEditor.ExtensionPoints.ObjectModel</c>, which the core's
    /// analysis imports; the object model types themselves are in <c>MEFEditor.ExtensionPoints</c>.
    /// </summary>
    public static class NamespaceDoc
    {
    }
}
