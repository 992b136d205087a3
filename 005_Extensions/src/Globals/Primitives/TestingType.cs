using MEFEditor.ExtensionPoints;
using Mono.Cecil;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Test type whose method list is built through AddMethod. Apart from FullName and Methods, its
    /// members throw NotImplementedException.
    /// </summary>
    class TestingType : IType
    {
        public TestingType(string fullname)
        {
            this.FullName = fullname;
            // FullName must be set before this call, because AddMethod flags a method as
            // constructor by comparing its name with FullName.
            AddMethod(fullname, fullname);
        }

        List<IMethodInfo> _methods = new List<IMethodInfo>();
        /// <summary>
        /// name becomes the whole Signature, and every method added is static with no parameters.
        /// Example: new TestingType("A.B") holds one static constructor "A.B" returning "A.B".
        /// </summary>
        public void AddMethod(string name, string returnType)
        {
            TestingMethodInfo info = new TestingMethodInfo();
            info.Signature = name;
            info.ReturnType = returnType;
            info.ParametersInfo = new TestingParamInfo();
            if (name == FullName)
                info.IsConstructor = true;
            info.IsStatic = true;
            _methods.Add(info);
        }

        #region IType Members

        public string Alias
        {
            get { throw new NotImplementedException(); }
        }

        public MEFEditor.ExtensionPoints.IAssembly Assembly
        {
            get { throw new NotImplementedException(); }
        }

        public MEFEditor.ExtensionPoints.IComponentInfo ComponentInfo
        {
            get { throw new NotImplementedException(); }
        }

        public bool ForEachBaseType(Predicate<string> visitor)
        {
            throw new NotImplementedException();
        }

        public string FullName
        {
            get;
            set;
        }

        public string Generic(string name)
        {
            throw new NotImplementedException();
        }

        public string Generic(int position)
        {
            throw new NotImplementedException();
        }

        public IMethod GetMethod(IMethodInfo methodInfo)
        {
            throw new NotImplementedException();
        }

        public bool Is(string fullname)
        {
            throw new NotImplementedException();
        }

        public IMethodInfo[] Methods
        {
            // Returns a copy, so callers cannot change the registered list.
            get { return _methods.ToArray(); }
        }

        public int Metric(string parentType)
        {
            throw new NotImplementedException();
        }

        #endregion



        #region IType Members


        public Access Access
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IType Members


        public IMethodInfo[] Constructors
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        public IMethodInfo[] GetOverloads(string signature)
        {
            throw new NotImplementedException();
        }
    }
}
