/*
 * Pairs an instance with the provider able to remove it from the code.
 */
using MEFEditor.ExtensionPoints;

namespace Extensions.Globals.Primitives
{
    internal class RemovaebleItem
    {
        public readonly IInstance Instance;
        public readonly IRemoveProvider RemoveProvider;

        public RemovaebleItem(IInstance instance, IRemoveProvider removeProvider)
        { 
            Instance = instance;
            RemoveProvider = removeProvider;
        }
    }
}
