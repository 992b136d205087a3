using System.Collections.Generic;

namespace MEFEditor.Main
{
    /// <summary>
    /// Dictionary that keeps a list of values for each key. A null key is allowed and is kept
    /// apart from the other keys.
    /// </summary>
    public class MultiDictionary<TKey, TValue>
    {
        private Dictionary<TKey, List<TValue>> _values = new Dictionary<TKey, List<TValue>>();
        private List<TValue> _nullKeyValues;

        /// <summary>
        /// Appends the values to the list of the key, creating the list when the key is new.
        /// </summary>
        public void Add(TKey key, params TValue[] values)
        {
            List<TValue> list = Get(key);
            if (list == null)
            {
                list = new List<TValue>();
                if (key == null)
                    _nullKeyValues = list;
                else
                    _values.Add(key, list);
            }
            list.AddRange(values);
        }

        /// <summary>
        /// Returns the stored list itself, so changes to it are seen by the dictionary, or null
        /// when the key has no values.
        /// </summary>
        public List<TValue> Get(TKey key)
        {
            if (key == null)
                return _nullKeyValues;

            List<TValue> list;
            _values.TryGetValue(key, out list);
            return list;
        }

        /// <summary>
        /// Removes the key with all its values.
        /// </summary>
        public void Remove(TKey key)
        {
            if (key == null)
                _nullKeyValues = null;
            else
                _values.Remove(key);
        }
    }
}
