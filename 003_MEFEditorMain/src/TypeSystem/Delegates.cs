/*
 * Declares delegates for looking up type definitions by signature, type notifications and
 * signature invalidation.
 */
namespace MEFEditor.Main.TypeSystem
{
    using ExtensionPoints;
    using Internals;

    internal delegate ITypeDefinition DefinitionRequest(string signature);
    internal delegate void TypeEvent(InternalType type);
    internal delegate void SignatureInvalidation(string signature);
}
