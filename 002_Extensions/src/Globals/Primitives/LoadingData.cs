/*
 * Carries the data for loading a collection directly: the parent instance, plus the items, each
 * with its way to be removed.
 */
using MEFEditor.ExtensionPoints;
using System.Collections.Generic;
using System.Linq;

namespace Extensions.Globals.Primitives
{
    internal class LoadingData
    {
        public readonly IInstance Parent;
        public readonly RemovaebleItem[] Items;
        public LoadingData(IInstance parent, IEnumerable<RemovaebleItem> items)
        {
            // Copies the items once, so the sequence passed in is enumerated only here.
            Items = items.ToArray();
            Parent = parent;
        }
    }
}
