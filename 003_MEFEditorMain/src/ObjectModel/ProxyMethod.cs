/*
 * Method object whose method info can be set from outside; asking for its parameters info throws
 * NotSupportedException.
 */
using System;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.ObjectModel
{
    internal class ProxyMethod : IMethod
    {
        public IType ContainingType { get; private set; }
        public IParametersInfo ParametersInfo { get { throw new NotSupportedException( "Parameters info is not available for ProxyMethod." ); } }
        public IMethodInfo MethodInfo { get; set; }
        public IInvokeInfo InvokeInfo { get; private set; }
    }
}
