using System.Collections.Generic;

namespace IxriVo
{
    /// <summary>
    /// Multimap kept sorted by key: several values may share a key, and EqualRange gives them in the
    /// order they were added.
    /// </summary>
    public class LSortedList<TKey, TValue>
    {
        SortedList<TKey, List<TValue>> mItems = new SortedList<TKey, List<TValue>>();

        public void Add(TKey key, TValue value)
        {
            List<TValue> values;
            if (!mItems.TryGetValue(key, out values))
            {
                values = new List<TValue>();
                mItems.Add(key, values);
            }
            values.Add(value);
        }

        public IEnumerable<TValue> EqualRange(TKey key)
        {
            List<TValue> values;
            return mItems.TryGetValue(key, out values) ? values : new List<TValue>();
        }
    }
}
