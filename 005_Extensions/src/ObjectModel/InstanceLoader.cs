using MEFEditor.ExtensionPoints;

namespace Extensions.ObjectModel
{
    /// <summary>
    /// A delegate for lazy instances loading
    /// </summary>
    /// <returns>the loaded instance</returns>
    delegate IInstance InstanceLoader();
}
