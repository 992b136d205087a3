using System.Collections.Generic;
using System.Linq;

using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.CacheSystem
{
    /// <summary>
    /// Keeps loaded data, such as assemblies or parsed instructions, under an id (a path, a project
    /// or the key of the instructions) for as long as the dependencies given with it stay valid.
    /// </summary>
    internal static class DataCache
    {
        private class Entry
        {
            public object Data;
            public IDependency[] Dependencies;
        }

        private static Dictionary<object, Entry> _entries = new Dictionary<object, Entry>();

        /// <summary>
        /// Returns null when nothing is cached under the id, or when a dependency of the entry is
        /// no longer valid; such an entry is dropped.
        /// </summary>
        public static object GetCached(object id)
        {
            Entry entry;
            if (!_entries.TryGetValue(id, out entry))
                return null;

            if (entry.Dependencies.Any(dep => !dep.IsValid))
            {
                _entries.Remove(id);
                return null;
            }
            return entry.Data;
        }

        /// <summary>
        /// Stores the data under the id, replacing what was cached there. Null dependencies mean
        /// the entry never expires.
        /// </summary>
        public static void Cache(object id, object data, IEnumerable<IDependency> deps)
        {
            _entries[id] = new Entry
            {
                Data = data,
                Dependencies = deps == null ? new IDependency[0] : deps.ToArray()
            };
        }

        public static void UnCache(object id)
        {
            _entries.Remove(id);
        }

        /// <summary>
        /// Forgets every entry, used when the type system is reloaded.
        /// </summary>
        public static void Clear()
        {
            _entries.Clear();
        }
    }
}
