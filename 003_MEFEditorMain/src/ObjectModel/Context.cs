/*
 * Resolves type names for code running in one type's scope, and records each name it looks up as a
 * dependency in the cross call data. The constructor collects the context type's full name, each
 * of its enclosing names and the namespaces imported by the source code element. FindType tries
 * each of these as a prefix before the bare name. GetFriendlyTypeName uses the same set the other
 * way, dropping a namespace that is in scope. SetInvokeDetails fills in the called method details
 * after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ObjectModel.Executing;
using MEFEditor.Main.ChangesHandling;
using MEFEditor.Main.TypeSystem.Internals;
using MEFEditor.Main.TypeSystem;
using MEFEditor.Main.Editations;
using MEFEditor.Main.Tools;

namespace MEFEditor.Main.ObjectModel
{
    class Context : IContext
    {
        CrossCallData _ccData;

        InternalType _contextType;
        public IType ContextType { get { return _contextType; } }

        public ILanguageDefinition Language { get; private set; }
        public IMethod CalledMethodImplementation { get; private set; }
        public IMethodInfo CalledMethodDeclaration { get; private set; }
        public IInvokeInfo InterpretedInstructions { get; private set; }


        /// <summary>
        /// Holds the context type's own name, its enclosing names and the imported namespaces,
        /// sorted so FindType walks them in a fixed order.
        /// </summary>
        SortedSet<string> _namespaces = new SortedSet<string>();
        HashSet<string> _variables = new HashSet<string>();

        public Context(IType contextType, IInvokeInfo info, CrossCallData ccData)
        {
            if (info != null)
                Language = ObjectModelManager.GetLanguageDefinition(info.Language);
            _ccData = ccData;
            _contextType = contextType as InternalType;
            if (_contextType != null)
            {
                addDependency(_contextType.FullName);
                // For "A.B.C" this adds "A.B.C", "A.B" and "A", and stops when getOuterName
                // returns null.
                for (string ns = _contextType.FullName; ns != null; ns = getOuterName(ns))
                {
                    _namespaces.Add(ns);
                }
                addNamespaces(info);
            }
        }

        internal void SetInvokeDetails(IMethod calledMethodImpl, IMethodInfo calledMethodDecl, IInvokeInfo interpretedInstructions)
        {
            CalledMethodDeclaration = calledMethodDecl;
            CalledMethodImplementation = calledMethodImpl;
            InterpretedInstructions = interpretedInstructions;
        }

        void addNamespaces(IInvokeInfo info)
        {
            // A context without invoke info, such as a proxy's, has no source to import from.
            if (info == null) return;
            EnvDTE.CodeElement sourceCode = info.Instructions as EnvDTE.CodeElement;
            if (sourceCode == null) return;
            IEnumerable<string> namespaces = VSEventManager.GetNamespaces(sourceCode);
            foreach (string ns in namespaces)
                _namespaces.Add(ns);
        }

        internal void AddDeclaredVariable(string variable)
        {
            _variables.Add(variable);
        }

        #region IContext
        public IType FindType(string typeName)
        {
            // An empty name is rejected before any lookup, so no dependency is recorded for it.
            if (typeName.Length == 0)
                throw new NotSupportedException("empty typeName is not supported");

            string sourceName = string.Join(".", typeName);
            IType result;
            string ns;

            // Reverse ordinal order puts each enclosing name before its own prefixes, so the
            // innermost scope that holds the name wins, e.g. "A.B.C.X" before "A.X".
            foreach (string outerName in _namespaces.Reverse())
            {
                ns = outerName;
                if (getType(ns + "." + sourceName, out result))
                    return result;
                ns = getOuterName(ns);
            }

            // Falls back to the name as given, treated as fully qualified; each failed try before
            // this has already been recorded as a dependency.
            if (getType(sourceName, out result))
                return result;

            return null;
        }

        /// <summary>
        /// Returns the text before the last dot that is outside angle brackets, or null when there
        /// is none. Scanning from the end, '&gt;' opens a generic argument and '&lt;' closes it, so
        /// "A.B.List&lt;C.D&gt;" gives "A.B". A '&lt;' with no matching '&gt;' after it throws
        /// FormatException.
        /// </summary>
        string getOuterName(string fullName)
        {
            int depth = 0;

            for (int i = fullName.Length - 1; i >= 0; --i)
            {
                switch (fullName[i])
                {
                    case '>':
                        depth++;
                        break;
                    case '<':
                        if (depth == 0)
                            throw new FormatException("wrong fullName format");
                        --depth;
                        break;
                    case '.':
                        if (depth == 0)
                            return fullName.Substring(0, i);
                        break;
                }
            }

            return null;
        }

        /// <summary>
        /// tries to find type acc. to full name
        /// </summary>
        /// <returns>true if type has been found</returns>
        bool getType(string fullName, out IType type)
        {
            // Without a context type the name is looked up in the runtime, as CrossCallData does
            // without a context.
            IAssembly assembly = _contextType == null ? AssemblyLoader.Runtime : _contextType.Assembly;
            type = assembly.FindType(fullName);
            if (type == null)
            {
                // A name that is not found is still recorded. A found name is recorded only when
                // it comes from outside the runtime assembly.
                addDependency(fullName);
                return false;
            }
            if (type.Assembly != AssemblyLoader.Runtime)
                addDependency(fullName);
            return true;
        }

        void addDependency(string fullname)
        {
            IDependency dependency = _ccData.CreateDependency(DependencyType.None, fullname);
            _ccData.AddDependencies(new IDependency[] { dependency });
        }

        public IMethodInfo GetMethod(IType type, IMethodSearchingPattern pattern)
        {
            IMethodInfo result = MethodTools.GetOverloadMatch(type, pattern);
            return result;
        }

        public string GetFriendlyTypeName(IType type)
        {
            if(type.Alias != null)
                return type.Alias;

            string fullName = type.FullName;
            string[] parts = fullName.Split('.');

            if (parts.Length == 1)
                return fullName;

            string safe = parts[parts.Length - 1];
            string outer = string.Join(".", parts, 0, (parts.Length - 1));

            // "System.Text.StringBuilder" becomes "StringBuilder" only when "System.Text" is in
            // the set; otherwise the full name is returned.
            if (_namespaces.Contains(outer))
                return safe;
            
            return fullName;
        }

        public string[] DeclaredVariables
        {
            get
            { return _variables.ToArray(); }
        }
        #endregion
    }
}
