/*
 * Shares one Dictionary between threads by taking a lock on it for every add, lookup, indexed read
 * and clear. Each call is atomic on its own, but a ContainsKey followed by a read or an Add takes
 * the lock twice.
 */
using System.Collections.Generic;

namespace IS.Helper
{
    /// <summary>
    /// Dictionary guarded by a lock.
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _Items = new Dictionary<TKey, TValue>();

        public void Add(TKey key, TValue value)
        {
            lock (_Items)
                _Items.Add(key, value);
        }

        public bool ContainsKey(TKey key)
        {
            lock (_Items)
                return _Items.ContainsKey(key);
        }

        /// <summary>
        /// There is no setter. A key that is not present throws KeyNotFoundException from the inner
        /// dictionary.
        /// </summary>
        public TValue this[TKey key]
        {
            get
            {
                lock (_Items)
                    return _Items[key];
            }
        }

        public void Clear()
        {
            lock (_Items)
                _Items.Clear();
        }
    }
}
