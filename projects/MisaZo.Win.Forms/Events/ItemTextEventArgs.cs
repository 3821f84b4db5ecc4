/*
 * Lets a handler supply display text for an item. Assigning Text marks the event handled.
 */
using System.ComponentModel;

namespace MisaZo.Win.Forms.Events;
public class ItemTextEventArgs : HandledEventArgs {
  public ItemTextEventArgs(object item) {
    this.Item = item;
  }
  public object Item { get; private set; }
  private string _text;
  public string Text {
    get { return _text; }
    set { 
      _text = value;
      Handled = true;
    }
  }
}
