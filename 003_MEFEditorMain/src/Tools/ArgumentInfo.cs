/*
 * Wraps one argument instance for a call's argument list; the instance is set at construction.
 */
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.Tools
{
    class ArgumentInfo : IArgumentInfo
    {
        public ArgumentInfo(IInstance instance)
        {
            Instance = instance;
        }

        public IInstance Instance { get; private set; }
    }
}
