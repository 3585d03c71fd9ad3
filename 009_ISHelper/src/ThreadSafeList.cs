/*
 * Shares one List between threads. Add and Remove run under a lock on the inner list, and
 * enumeration copies the items to an array under the same lock. A foreach therefore walks a fixed
 * snapshot while other threads keep changing the list.
 */
using System.Collections;
using System.Collections.Generic;

namespace IS.Helper
{
    /// <summary>
    /// List guarded by a lock; enumeration walks a copy.
    /// </summary>
    public class ThreadSafeList<T> : IEnumerable<T>
    {
        private readonly List<T> _Items = new List<T>();

        public void Add(T item)
        {
            lock (_Items)
            {
                _Items.Add(item);
            }
        }

        public bool Remove(T item)
        {
            lock (_Items)
            {
                // Removes only the first equal item and returns false when none matches.
                return _Items.Remove(item);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (_Items)
            {
                return ((IEnumerable<T>)_Items.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
