/*
 * Holds user-defined type definitions under the assembly name "Runtime" and leaves building them
 * to its TypesManager. Every lookup is forwarded to that manager. Non-generic raw names are
 * recorded so that CheckNonGenericTypes can later confirm each one resolves, and aliases are
 * mapped to raw names for ConvertAlias. It reports no references and no components.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using MEFEditor.Main.TypeSystem;
using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.TypeSystem
{
    // user defined types: it holds their definitions but doesn't build them
    internal class Runtime : IAssembly
    {
        public string Name { get; private set; }
        public TypesManager TypesManager { get; private set; }
        /// <summary>
        /// A new empty array is returned on each call, so the recursive and non-recursive lookups
        /// behave the same.
        /// </summary>
        public IAssembly[] References {
            get {
                return new IAssembly[] {
                };
            }
        }
        public Runtime()
        {
            Name = "Runtime";
            this.TypesManager = new TypesManager(this, false);
        }

        /// <summary>
        /// A definition with a null RawName is logged and dropped. Raw names containing '&lt;' skip
        /// the completeness check but are still added, and a repeated alias points to the last
        /// definition that used it.
        /// </summary>
        public void AddDefinition(ITypeDefinition definition)
        {
            if (definition.RawName == null)
            {
                Log.Error("User type definition {0}.RawName is null. This definion cannot be added", definition);
            }
            else
            {
                // generic definitions are ignored 
                if (!definition.RawName.Contains('<')) 
                    _toCheck.Add(definition.RawName);
                if (definition.Alias != null)
                    _aliases[definition.Alias] = definition.RawName;
                TypesManager.AddDefinition(definition);
            }
        }

        // if all non-generic types are present in current definitions 
        // than it is fine
        public bool CheckNonGenericTypes()
        {
            // Every recorded name is checked rather than stopping at the first miss; with nothing
            // recorded the result is true.
            bool isValid = true;
            foreach (string name in _toCheck)
                if (TypesManager.FindType(name) == null)
                    isValid = false;
            return isValid;

        }

       

        #region IAssembly Members

        public IType FindType(string fullName)
        {
            return NonRecursiveFindType(fullName);
        }

        public IType NonRecursiveFindType(string fullname)
        {
            return TypesManager.FindType(fullname);
        }

        public string GetRawname(string signature)
        {
            return TypesManager.GetRawname(signature);
        }

        public string NonRecursiveGetRawname(string signature)
        {
            // Same as GetRawname, since this assembly has no references to search.
            return GetRawname(signature);
        }

        public IType[] Components
        {
            get {
                return new IType[] { };
            }
        }

        public IDependency[] Dependencies
        {
            // Returns null rather than an empty array.
            get { return null; }
        }

        #endregion

        internal string ConvertAlias(string alias)
        {
            // An unknown alias yields null.
            string retVal;
            _aliases.TryGetValue(alias, out retVal);
            return retVal;
        }

        #region members

        /// <summary>
        /// A set, so a raw name added more than once is checked only once.
        /// </summary>
        private HashSet<string> _toCheck = new HashSet<string>();
        private Dictionary<string, string> _aliases = new Dictionary<string, string>();
        #endregion
    }
}
