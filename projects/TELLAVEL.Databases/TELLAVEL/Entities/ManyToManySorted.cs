/*
 * Adds a SortIndex to a many-to-many link so that links can carry an explicit order.
 */
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {
    public class ManyToManySorted<TOwner, TReference> : ManyToMany<TOwner, TReference>, ISortedObject where TReference : class {
        public virtual int SortIndex {
            get;
            set;
        }
    }
}
