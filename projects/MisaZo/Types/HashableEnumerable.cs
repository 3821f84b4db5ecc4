/*
 * Wraps a sequence so it can serve as a hash key that is compared by its contents in order.
 */
using System.Collections.Generic;
using System.Linq;

namespace MisaZo.Types
{
    public struct HashableEnumerable<T>
    {
        private readonly IEnumerable<T> _collection;

        public HashableEnumerable(IEnumerable<T> collection)
        {
            _collection = collection;
        }

        public IEnumerable<T> Collection { get { return _collection; } }

        public override int GetHashCode()
        {
            // The hash XORs the hashes of the non-null members, so it ignores order while Equals
            // does not. [1,2] and [2,1] share a hash but are not equal, and duplicates cancel, so
            // [5,5] hashes to 0.
            int res = 0;
            foreach (T member in Collection)
            {
                if (!ReferenceEquals(member, null)) res ^= member.GetHashCode();
            }
            return res;
        }

        public override bool Equals(object obj)
        {
            if (obj is HashableEnumerable<T>) return Equals((HashableEnumerable<T>)obj);
            return base.Equals(obj);
        }

        public bool Equals(HashableEnumerable<T> obj)
        {
            return Collection.SequenceEqual(obj.Collection);
        }
    }
}
