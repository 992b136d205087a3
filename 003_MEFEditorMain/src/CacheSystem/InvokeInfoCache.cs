using System;
using System.Collections.Generic;

using MEFEditor.ExtensionPoints;
using MEFEditor.Main.ObjectModel;

namespace MEFEditor.Main.CacheSystem
{
    /// <summary>
    /// Remembers what the parsers made of given instructions, one entry per parsing stage, so that
    /// the same instructions are not parsed again while the dependencies of the result stay valid.
    /// The entries are kept in the <see cref="DataCache"/>.
    /// </summary>
    internal static class InvokeInfoCache
    {
        /// <summary>
        /// Returns the cached translation of source, or null on a miss. An entry with an invalid
        /// dependency is dropped and counts as a miss.
        /// </summary>
        public static CachedInvokeInfo ConvertInvokeInfo(IInvokeInfo source)
        {
            var key = getKey(source);
            if (key == null)
                return null;

            return DataCache.GetCached(key) as CachedInvokeInfo;
        }

        /// <summary>
        /// Stores the translation. The dependencies are copied at once, because the caller clears
        /// the set it passes right after this call.
        /// </summary>
        public static void SetConversion(IInvokeInfo source, IInvokeInfo parsed, IEnumerable<IDependency> deps)
        {
            var key = getKey(source);
            if (key == null)
                return;

            var cached = new CachedInvokeInfo(parsed, deps);
            DataCache.Cache(key, cached, cached.Dependencies);
        }

        /// <summary>
        /// Wrappers such as initialized invoke infos are rebuilt with each definition but keep the
        /// same instructions, so the key is the instructions with their language. The type the code
        /// runs in is part of the key too, because one generic body resolves its type names
        /// differently for each type argument. Dirty or empty instructions are not cached.
        /// </summary>
        private static Tuple<object, string, IType> getKey(IInvokeInfo source)
        {
            if (source.IsDirty || source.Instructions == null)
                return null;

            var ccData = ObjectModelManager.ActiveCrossCallData;
            var context = ccData == null ? null : ccData.Context;
            var contextType = context == null ? null : context.ContextType;
            return Tuple.Create(source.Instructions, source.Language, contextType);
        }
    }
}
