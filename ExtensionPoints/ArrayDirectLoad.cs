using System.Collections.Generic;

namespace MEFEditor.ExtensionPoints
{
    /// <summary>
    /// Content of an array that array types load directly.
    /// </summary>
    public class ArrayDirectLoad : IArrayDefinition
    {
        private readonly Dictionary<string, IInstance> _items = new Dictionary<string, IInstance>();

        /// <summary>Length of each dimension.</summary>
        public int[] DimensionLengths { get; set; }

        /// <summary>
        /// A one-dimensional array holding the items in order.
        /// </summary>
        public static ArrayDirectLoad FromEnumerable(IEnumerable<IInstance> items)
        {
            var result = new ArrayDirectLoad();
            int count = 0;
            foreach (var item in items)
            {
                result.SetItem(item, new int[] { count });
                ++count;
            }
            result.DimensionLengths = new int[] { count };
            return result;
        }

        /// <summary>
        /// Determines whether the index has one value per dimension, each within its dimension.
        /// </summary>
        public static bool MatchRange(int[] index, int[] dimensionLengths)
        {
            if (index == null || dimensionLengths == null || index.Length != dimensionLengths.Length)
                return false;
            for (int i = 0; i < index.Length; ++i)
                if (index[i] < 0 || index[i] >= dimensionLengths[i])
                    return false;
            return true;
        }

        /// <summary>Item at the index; null when it was never set.</summary>
        public IInstance GetItem(int[] index)
        {
            IInstance item;
            _items.TryGetValue(key(index), out item);
            return item;
        }

        /// <summary>Sets the item at the index.</summary>
        public void SetItem(IInstance value, int[] index)
        {
            _items[key(index)] = value;
        }

        private static string key(int[] index)
        {
            return string.Join(",", index);
        }
    }
}
