/*
 * Base for collection rows that carry an int Id and a typed Owner; the owner can also be read as
 * object through the interface.
 */
using TELLAVEL.Entities.Interfaces;

namespace TELLAVEL.Entities {

    public abstract class SpecialCollectionItemBase<TOwner> : ItemWithId<int>, ISpecialCollectionItem {

        public virtual TOwner Owner { get; set; }

        object ISpecialCollectionItem.Owner => Owner;

    }

}
