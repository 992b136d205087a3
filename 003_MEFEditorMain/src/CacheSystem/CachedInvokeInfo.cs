using System.Collections.Generic;
using System.Linq;

using MEFEditor.ExtensionPoints;

namespace MEFEditor.Main.CacheSystem
{
    /// <summary>
    /// container for cached InvokeInfo or cached error
    /// combines IInvokeInfo with list of IDependency to more simple cache system
    /// </summary>
    internal class CachedInvokeInfo
    {
        /// <summary>
        /// cached InvokeInfo
        /// </summary>
        /// <see cref="IInvokeInfo"/>
        public readonly IInvokeInfo InvokeInfo;

        /// <summary>
        /// dependencies constructed from IInvokeInfo and IDependency list from caches
        /// includes both type dependencies from InvokeInfo and compilation dependecy from cache
        /// </summary>
        /// <see cref="IDependency"/>
        /// <see cref="IInvokeInfo.Dependencies"/>
        /// <see cref="ICacheDependency"/>
        public readonly IDependency[] Dependencies;

        /// <summary>
        /// Dependencies always holds the passed deps, followed by the InvokeInfo dependencies when
        /// those are not null.
        /// </summary>
        public CachedInvokeInfo(IInvokeInfo invokeInfo, IEnumerable<IDependency> deps)
        {
            InvokeInfo = invokeInfo;

            // Copying into a new list leaves the caller's sequence unchanged; a null deps would
            // throw in either branch.
            if (invokeInfo.Dependencies != null)
            {
                var depList = new List<IDependency>(deps);
                depList.AddRange(invokeInfo.Dependencies);
                deps = depList;
            }
            // The sequence is read into an array once, so later changes to the source do not reach
            // the cache entry.
            Dependencies = deps.ToArray();
        }
    }
}
