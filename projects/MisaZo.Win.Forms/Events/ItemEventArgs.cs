/*
 * Cancelable event arguments naming an item and the collection it belongs to. The moving variant
 * adds the item's old and new positions.
 */
using System.Collections;
using System.ComponentModel;

namespace MisaZo.Win.Forms.Events;
public class ItemEventArgs : CancelEventArgs {
  public ItemEventArgs(IEnumerable collection, object item) {
    this.Collection = collection;
    this.Item = item;
  }

  public IEnumerable Collection { get; private set; }
  public object Item { get; private set; }
}

/// <summary>
/// Requires an IList rather than any IEnumerable, since the indexes refer to list positions.
/// </summary>
public class ItemMovingEventArgs : ItemEventArgs {
  public ItemMovingEventArgs(IList collection, object item, int oldIndex, int newIndex)
    : base(collection, item) {
    this.OldIndex = oldIndex;
    this.NewIndex = newIndex;
  }

  public int OldIndex { get; private set; }
  public int NewIndex { get; private set; }

}
