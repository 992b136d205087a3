/*
 * Carries the data for one method call: the argument infos, the call's editations and the context
 * of the calling method, all fixed at construction because every setter is private.
 */
using Extensions.Interpreting.Editations;
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.Linq;

namespace Extensions.Globals.Primitives
{
    internal class CallInfo : ICallInfo
    {
        public CallInfo(IArgumentInfo[] arguments, CallEditations editations, IContext callingMethodContext)
        {
            Arguments = arguments;
            CallEditations = editations;
            CallingMethodContext = callingMethodContext;
        }

        /// <summary>
        /// Builds argument infos from bare instances, each wrapped in an ArgumentInfo whose second
        /// argument is null; CallEditations stays null on this path. With no instances passed,
        /// Arguments is an empty array.
        /// </summary>
        public CallInfo(IContext callingMethodContext, params IInstance[] arguments)
        {
            List<IArgumentInfo> arr = new List<IArgumentInfo>();
            foreach (var item in arguments)
            {
                arr.Add(new ArgumentInfo(item, null));
            }
            Arguments = arr.ToArray();
            CallingMethodContext = callingMethodContext;
        }

        public IArgumentInfo[] Arguments
        {
            get;
            private set;
        }

        public ICallEditations CallEditations
        {
            get;
            private set;
        }

        public IContext CallingMethodContext
        {
            get;
            private set;
        }
    }
}
