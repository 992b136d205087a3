/*
 * Pairs a proxied type with the ProxyMethodCall used for it; both are set once in the constructor
 * and stay readonly afterwards.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.TypeSystem.Internals;

namespace MEFEditor.Main.ObjectModel
{
    public class ProxyProtocol
    {
        public ProxyProtocol( IType proxiedType, ProxyMethodCall proxyCall )
        {
            ProxiedType = proxiedType;
            ProxyCall = proxyCall;               
        }

        public readonly IType ProxiedType;
        public readonly ProxyMethodCall ProxyCall;        
    }
}
