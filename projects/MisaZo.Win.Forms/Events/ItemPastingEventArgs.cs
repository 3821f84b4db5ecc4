/*
 * Names an item and its target collection for a paste. Unlike ItemEventArgs, it offers no cancel
 * flag.
 */
using System;
using System.Collections;

namespace MisaZo.Win.Forms.Events;
public class ItemPastingEventArgs : EventArgs {
  public ItemPastingEventArgs(IEnumerable collection, object item) {
    this.Collection = collection;
    this.Item = item;
  }

  public IEnumerable Collection { get; private set; }
  public object Item { get; private set; }
}
