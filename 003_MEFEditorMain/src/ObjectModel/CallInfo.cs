/*
 * Describes a call whose arguments are the given instances, each wrapped in an ArgumentInfo in the
 * same order; it reports neither call editations nor a calling context, returning null for both.
 */
using System.Collections.Generic;
using System.Linq;
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.ObjectModel
{
    internal class CallInfo : ICallInfo
    {
        public CallInfo( params IInstance[] arguments )
        {
            var infos = new List<IArgumentInfo>();
            foreach( var arg in arguments )
                infos.Add( new ArgumentInfo( arg ) );
            Arguments = infos.ToArray();
        }
        public IArgumentInfo[] Arguments { get; private set; }
        public ICallEditations CallEditations { get { return null; } }
        public IContext CallingMethodContext { get { return null; } }
    }
}
