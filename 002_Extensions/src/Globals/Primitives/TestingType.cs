/*
 * Models a type by full name with a list of method infos; the constructor registers a constructor
 * method named after the type, and AddMethod appends further static methods. Methods exposes a
 * copy of that list, so callers cannot change it.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Extensions.Globals.Primitives
{
    internal class TestingType : IType
    {
        /// <summary>
        /// Holds methods in insertion order; duplicate names are kept.
        /// </summary>
        List<IMethodInfo> _methods = new List<IMethodInfo>();


        public TestingType(string fullname)
        {
            // FullName must be set before AddMethod, since AddMethod compares the name with
            // FullName to flag a constructor. Example: new TestingType("Foo") yields one method
            // with Signature and ReturnType "Foo", and IsConstructor and IsStatic both true.
            FullName = fullname;
            AddMethod(fullname, fullname);
        }

        public void AddMethod(string name, string returnType)
        {
            TestingMethodInfo memberInfo = new TestingMethodInfo();
            memberInfo.Signature = name;
            memberInfo.ReturnType = returnType;
            memberInfo.ParametersInfo = new TestingParamInfo();
            // Only the IsConstructor assignment depends on this test; IsStatic below is set for
            // every method. AddMethod("Bar", "Int32") on type Foo gives IsConstructor false and
            // IsStatic true.
            if(name == FullName)
            memberInfo.IsConstructor = true;
            memberInfo.IsStatic = true;
            _methods.Add(memberInfo);
        }


        public string Alias
        {
            get { throw new NotImplementedException(); }
        }

        public IAssembly Assembly
        {
            get { throw new NotImplementedException(); }
        }

        public IComponentInfo ComponentInfo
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
            // ToArray builds a new array on each read.
            get { return _methods.ToArray(); }
        }

        public int Metric(string parentType)
        {
            throw new NotImplementedException();
        }

        public Access Access
        {
            get { throw new NotImplementedException(); }
        }

        public IMethodInfo[] Constructors
        {
            get { throw new NotImplementedException(); }
        }

        public IMethodInfo[] GetOverloads(string signature)
        {
            throw new NotImplementedException();
        }
    }
}
