/*
 * Stands in as an IInstance with no state of its own: each member throws NotImplementedException,
 * so it fits only where an instance must exist but is never queried, as with the This that
 * TestingExInfo sets.
 */
using MEFEditor.ExtensionPoints;
using System;

namespace Extensions.Globals.Primitives
{
    internal class TestingInst : IInstance
    {
        /// <summary>
        /// Any method call routed through this instance throws, so code that invokes methods on it
        /// fails at the first call.
        /// </summary>
        public IInstance CallMethod(IMethodInfo methodInfo, ICallInfo callInfo)
        {
            throw new NotImplementedException();
        }

        public IInstance Cast(IType type)
        {
            throw new NotImplementedException();
        }

        public IType CreationType
        {
            get { throw new NotImplementedException(); }
        }

        public IEditations Editations
        {
            get { throw new NotImplementedException(); }
        }

        public object GetData(string name)
        {
            throw new NotImplementedException();
        }

        public void HintID(string id)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// ID has no backing value and HintID stores nothing, so this instance carries no identity.
        /// </summary>
        public string ID
        {
            get { throw new NotImplementedException(); }
        }

        public IInterpretingInfo InterpretingInfo
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsComponent
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsConstructed
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Reading IsDirty throws, and SetDirty keeps no flag, so dirtiness cannot be tracked on
        /// this instance.
        /// </summary>
        public bool IsDirty
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsShared
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Type and CreationType both throw, so the instance cannot report what it is.
        /// </summary>
        public IType Type
        {
            get { throw new NotImplementedException(); }
        }

        public object Value
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsStartingInstance
        {
            get { throw new NotImplementedException(); }
        }

        public void SetDirty()
        {
            throw new NotImplementedException();
        }
    }
}
