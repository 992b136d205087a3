using MEFEditor.ExtensionPoints;
using System;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Placeholder instance that TestingExInfo installs as This. Every member, including ID, Value
    /// and CallMethod, throws NotImplementedException. A test therefore passes only while the code
    /// under test holds a reference to it and never reads or calls it.
    /// </summary>
    class TestingInst : IInstance
    {
        #region IInstance Members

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

        public bool IsDirty
        {
            get { throw new NotImplementedException(); }
        }

        public bool IsShared
        {
            get { throw new NotImplementedException(); }
        }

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

        #endregion
    }
}
