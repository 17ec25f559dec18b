/*
 * A List<T> guarded by a reader/writer lock: Count and ToArray take the read lock, and Add and
 * Remove take the write lock. ToArray returns a snapshot copy. Duplicates are allowed, and Remove
 * deletes only the first match, returning false when none is found.
 */
using System.Collections.Generic;
using System.Linq;
using Castle.MicroKernel.Internal;

namespace Castle.Core.Internal
{
	public class SimpleThreadSafeCollection<T>
	{
		public int Count
		{
            get { using (@lock.ForReading()) { 
			return implementation.Count; 
                } }
		}

        public void Add(T item)
		{
            using (@lock.ForWriting())
            {
            implementation.Add(item);
            }
		}

        public bool Remove(T item)
        {
            using (@lock.ForWriting())
            {
                return implementation.Remove(item);
            }
        }

        public T[] ToArray()
        {
            using (@lock.ForReading())
            {
                return implementation.ToArray();
            }
        }
		
        readonly List<T> implementation = new List<T>();
	    readonly Lock @lock = Lock.Create();
        
    }
}
