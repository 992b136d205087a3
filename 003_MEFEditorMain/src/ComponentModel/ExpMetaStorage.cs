/*
 * Builds export metadata from stored attribute objects. Resolve converts each attribute against a
 * context type into an instance and keeps every dependency reported along the way. Each instance
 * then goes into a fresh MetaExport, which groups the instances' Value entries into lists under
 * their Key entry and remembers which keys were flagged as multiple.
 */
using MEFEditor.ExtensionPoints;
using MEFEditor.Main.Tools;
using System.Collections.Generic;

namespace MEFEditor.Main.ComponentModel
{
    internal class ExpMetaStorage
    {
        private class MetaExport : IMetaExport
        {
            Dictionary<string, bool> _multiples = new Dictionary<string, bool>();
            Dictionary<string, IEnumerable<IInstance>> _data = new Dictionary<string, IEnumerable<IInstance>>();

            /// <summary>
            /// Returns false for a key never added, or added only without the IsMultiple flag; once
            /// any entry for a key sets the flag, the key stays multiple.
            /// </summary>
            public bool IsMultiple(string key)
            {
                bool ret;
                _multiples.TryGetValue(key, out ret);
                return ret;
            }

            public IDictionary<string, IEnumerable<IInstance>> Data
            {
                get
                {
                    return _data;
                }
            }

            /// <summary>
            /// The instance must carry Key, Value and a boolean IsMultiple entry. Values under one
            /// key are appended in order and duplicates are kept, so two attributes with key "Name"
            /// give a list of two values.
            /// </summary>
            public void Add(IInstance instance)
            {
                IInstance value = instance.GetData("Value") as IInstance;
                string key = instance.GetData("Key") as string;
                if ((bool)instance.GetData("IsMultiple"))
                    _multiples[key] = true;
                if (!_data.ContainsKey(key))
                    _data[key] = new List<IInstance>();
                (_data[key] as List<IInstance>).Add(value);
            }
        }
        object[] _instructions;

        public IEnumerable<IDependency> Dependencies
        {
            get;
            private set;
        }

        public ExpMetaStorage(object[] atribs)
        {
            _instructions = atribs;
        }

        public IMetaExport Resolve(IType contextType)
        {
            MetaExport ret = new MetaExport();
            var dependencies = new List<IDependency>();
            // Each call replaces Dependencies with a new list, so it reflects only the latest
            // Resolve.
            Dependencies = dependencies;
            if (_instructions != null)
            {
                foreach (object k in _instructions)
                {
                    IDependency[] deps;
                    IInstance instance = AttributeTools.InstanceFromAttribute(contextType, k, out deps);
                    // Dependencies are kept even when the attribute yields no instance.
                    dependencies.AddRange(deps);
                    if (instance == null)
                        continue;
                    ret.Add(instance);
                }
            }
            return ret;
        }
    }
}
