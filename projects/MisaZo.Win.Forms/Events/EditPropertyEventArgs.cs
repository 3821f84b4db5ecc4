/*
 * Event arguments describing one property that an edit control wants edited: the owning editor,
 * the field and container controls, the object holding the property, the property's name and type,
 * and its current value. A handler reads Value and may write it back through the setter delegate
 * supplied by the raiser. A null delegate makes the property read-only.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.Events;
public class EditPropertyEventArgs : HandledEventArgs {
  private object _value;
  private readonly Action<object> _setValue;

  /// <summary>
  /// propertyInfo must be non-null because its Name and PropertyType are read here.
  /// </summary>
  public EditPropertyEventArgs(IEditControl owner, Control fieldControl, Control containerControl, object container, PropertyInfo propertyInfo, object value, Action<object> setValue) {
    Owner = owner;
    FieldControl = fieldControl;
    ContainerControl = containerControl;
    Container = container;

    this.PropertyInfo = propertyInfo;
    PropertyName = propertyInfo.Name;
    PropertyType = propertyInfo.PropertyType;
    _value = value;
    this._setValue = setValue;
  }

  /// <summary>
  /// Overload for properties known only by name and type; PropertyInfo stays null here, so handlers
  /// must rely on PropertyName and PropertyType.
  /// </summary>
  public EditPropertyEventArgs(IEditControl owner, Control fieldControl, Control containerControl, object container, string propertyName, Type propertyType, object value, Action<object> setValue) {
    Owner = owner;
    FieldControl = fieldControl;
    ContainerControl = containerControl;
    Container = container;

    PropertyName = propertyName;
    PropertyType = propertyType;
    _value = value;
    this._setValue = setValue;
  }


  public IEditControl Owner { get; private set; }
  public Control FieldControl { get; private set; }
  public Control ContainerControl { get; private set; }
  public object Container { get; private set; }
  public PropertyInfo PropertyInfo { get; }
  public string PropertyName { get; private set; }
  public Type PropertyType { get; private set; }

  /// <summary>
  /// Writing stores the value locally and immediately pushes it through the setter delegate. With a
  /// null delegate it throws instead, so check ReadOnly before assigning.
  /// </summary>
  public object Value {
    get => _value;
    set {
      if(_setValue == null) throw new InvalidOperationException("Read only value.");
      _value = value;
      _setValue(value);
    }
  }

  public bool ReadOnly {
    get {
      return _setValue == null;
    }
  }
}
