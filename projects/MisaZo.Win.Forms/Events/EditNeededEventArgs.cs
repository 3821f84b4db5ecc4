/*
 * Event arguments carrying an object to edit. Setting Object also sets Handled, so a handler
 * signals it supplied a replacement just by assigning it. The generic form does this for any T.
 */
using System;
using System.ComponentModel;

namespace MisaZo.Win.Forms.Events;
public class EditNeededEventArgs : HandledEventArgs {
  private ICloneable _object;
  public EditNeededEventArgs(ICloneable obj) {
    this._object = obj;
  }

  public ICloneable Object {
    get { return _object; }
    set {
      _object = value;
      Handled = true;
    }
  }
}

public class EditNeededEventArgs<T> : HandledEventArgs {
  private T _object;
  public EditNeededEventArgs(T obj) {
    this._object = obj;
  }

  public T Object {
    get { return _object; }
    set {
      _object = value;
      Handled = true;
    }
  }

}
