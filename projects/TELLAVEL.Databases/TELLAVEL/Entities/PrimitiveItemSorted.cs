/*
 * Adds a SortIndex so that primitive collection rows keep an explicit order.
 */
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {
    public class PrimitiveItemSorted<TOwner, TValue> : PrimitiveItem<TOwner, TValue>, ISortedObject {
        public virtual int SortIndex { get; set; }
    }
}
