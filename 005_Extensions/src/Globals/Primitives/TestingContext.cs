using MEFEditor.ExtensionPoints;
using Mono.Cecil;
using System;
using System.Collections.Generic;

namespace Extensions.Globals.Primitives
{
    /// <summary>
    /// Test context resolving types from a fixed set. Only FindType, ContextType and Language work.
    /// </summary>
    class TestingContext : IContext
    {
        Dictionary<string, IType> _types = new Dictionary<string, IType>();
        public TestingContext(IEnumerable<IType> types)
        {
            // Dictionary.Add throws ArgumentException when two types share a FullName, and
            // ArgumentNullException when a FullName is null.
            foreach (var type in types)
                _types.Add(type.FullName, type);
        }

        public bool CanAcces(IMethodInfo info)
        {
            throw new NotImplementedException();
        }

        


        public IType ContextType
        {
            get; set;
        }

        public IType FindType(string typeName)
        {
            IType ret;
            // An unknown name leaves ret null, so FindType returns null rather than throwing.
            _types.TryGetValue(typeName, out ret);
            return ret;
            
        }

        public string GetFriendlyTypeName(IType fullName)
        {
            throw new NotImplementedException();
        }

        public IMethodInfo GetMethod(IType type, IMethodSearchingPattern pattern)
        {
            throw new NotImplementedException();
        }

        public bool ImplicitConversion(IType sourceType, string targetTypeName)
        {
            throw new NotImplementedException();
        }


        #region IContext Members


        public ILanguageDefinition Language
        {
            get;
            set;
        }

        #endregion

        public string[] DeclaredVariables
        {
            get { throw new NotImplementedException(); }
        }
    }
}
