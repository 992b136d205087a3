/*
 * Declares TypeLoader, a parameterless delegate that yields an ITypeDefinition when it is invoked.
 */
namespace MEFEditor.Main.TypeSystem.Primitives
{
    using ExtensionPoints;

    internal delegate ITypeDefinition TypeLoader();
}
