using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.ObjectModel
{
    /// <summary>
    /// Handles every call made on an instance that carries a <see cref="ProxyProtocol"/>.
    /// </summary>
    public delegate IInstance ProxyMethodCall(IMethodInfo method, IExecInfo info);
}
