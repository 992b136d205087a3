/*
 * Resolves types by full name from a fixed set given at construction; FindType is the lookup that
 * answers, and ContextType and Language are plain settable slots that start as null.
 */
using MEFEditor.ExtensionPoints;
using System;
using System.Collections.Generic;

namespace Extensions.Globals.Primitives
{
    internal class TestingContext : IContext
    {
        /// <summary>
        /// Keyed by IType.FullName; filled once in the constructor and not changed afterwards.
        /// </summary>
        Dictionary<string, IType> _types = new Dictionary<string, IType>();

        public TestingContext(IEnumerable<IType> types)
        {
            // Dictionary.Add throws ArgumentException if two types share a FullName, and
            // ArgumentNullException for a null FullName.
            foreach (var item in types)
                _types.Add(item.FullName, item);
        }

        public bool CanAcces(IMethodInfo info)
        {
            throw new NotImplementedException();
        }

        public IType ContextType { get; set; }
        public IType FindType(string typeName)
        {
            IType item;
            // TryGetValue leaves item null on a miss, so an unknown name yields null rather than
            // an exception; a null typeName still throws ArgumentNullException.
            _types.TryGetValue(typeName, out item);
            return item;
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

        public ILanguageDefinition Language { get; set; }

        public string[] DeclaredVariables
        {
            get { throw new NotImplementedException(); }
        }

        public IMethodInfo CalledMethodDeclaration
        {
            get { throw new NotImplementedException(); }
        }

        public IMethod CalledMethodImplementation
        {
            get { throw new NotImplementedException(); }
        }

        public IInvokeInfo InterpretedInstructions
        {
            get { throw new NotImplementedException(); }
        }
    }
}
