/*
 * Keeps a stack of Windows Forms controls of one type so they can be reused instead of recreated.
 * AddTo takes a control from the pool, or makes a new one, and puts it in a container. Removing
 * the control later returns it to the pool. When a control is popped, a fixed list of properties
 * is copied back from a pristine instance, so a reused control starts with default settings. The
 * shared Default pool exists once per control type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace MisaZo.Win.Forms.Types
{
  public class ControlPool<T>
    where T : Control, new()
  {

    private readonly Stack<T> _stack = new Stack<T>();

    public static readonly ControlPool<T> Default = new ControlPool<T>();

    /// <summary>
    /// This is a freshly constructed control that serves only as the source of default property
    /// values during reset.
    /// </summary>
    private static readonly T _clean = new T();

    public ControlPool()
    {
      ExcludeResetProperties = Array.Empty<String>();
    }

    public IEnumerable<String> ExcludeResetProperties { get; set; }

    /// <summary>
    /// When true, children are always cleared on reuse. When false, they are never cleared. When
    /// null, they are cleared only if a fresh control has no children of its own.
    /// </summary>
    public Boolean? ResetChildControls { get; set; }

    public T PopOrCreate(Action<T> initialize = default)
    {
      T popped = Pop();
      if (popped is null)
      {
        popped = new T();
        // The initializer runs only for newly created controls. A reused control gets its
        // properties reset instead.
        initialize?.Invoke(popped);
      }
      return popped;
    }

    public T Pop()
    {
      if (_stack.Count == 0)
        return null;
      T control = _stack.Pop();
      // Names in ExcludeResetProperties keep whatever value the control had before it was pooled.
      foreach (PropertyInfo property in _properties.Where(p => !ExcludeResetProperties.Contains(p.Name)))
      {
        if (property.Name == "Items" && typeof(T).IsSubclassOf(typeof(ListControl)))
        {
          System.Collections.IList items = (System.Collections.IList)property.GetValue(control);
          items.Clear();
        }
        else
        {
          Object cleanValue = property.GetValue(_clean);
          property.SetValue(control, cleanValue);
        }
      }
      if (ResetChildControls == true || (ResetChildControls is null && _clean.Controls.Count == 0))
      {
        control.Controls.Clear();
      }
      return control;
    }

    public T AddTo(Control container, Action<T> init = default)
    {
      T control = PopOrCreate(init);
      container.Controls.Add(control);
      // The removal handler pushes the control back onto the stack, which completes the pop/push
      // cycle.
      control.AttachRemoveHandler(() => Push(control));
      return control;
    }

    public void Push(T control) => _stack.Push(control);

    private static readonly HashSet<String> _resettablePropertyNames = new HashSet<String>
    {
      nameof(Control.Dock),
      nameof(Control.Anchor),
      nameof(Control.AutoSize),
      nameof(Interfaces.IAutoSizingControl.AutoSizeY),
      nameof(Control.Visible),
      nameof(Control.Text),
      nameof(Control.Enabled),
      nameof(ComboBox.Items),
      "DisplayMemberEx",
      nameof(ComboBox.DisplayMember),
      nameof(ComboBox.ValueMember),
      nameof(ComboBox.DropDownStyle),
      nameof(ComboBox.DropDownWidth),
      nameof(TextBox.ReadOnly),
      nameof(Controls.ExpressionUC.ToggleVisible),
    };

    /// <summary>
    /// Static fields initialize in textual order, so this must stay below _resettablePropertyNames.
    /// Only readable, writable, non-indexed properties that the type actually has are kept.
    /// </summary>
    private static readonly PropertyInfo[] _properties = typeof(T).GetPropertiesCached()
      .Where(p => _resettablePropertyNames.Contains(p.Name) && p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

  }
}
