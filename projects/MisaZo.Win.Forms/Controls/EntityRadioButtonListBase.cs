/*
 * An entity control whose value is the one checked radio button among the Items, with each item
 * shown as a radio button in a flow panel. Items is observable, and its add and remove events
 * create or remove the buttons and keep a dictionary from value to button in step. ChildCreated is
 * always true, so Value reads and writes through GetValue and SetValue directly.
 */
namespace MisaZo.Win.Forms.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MisaZo.Events;
using MisaZo.Types;
using MisaZo.Win.Forms.Types;

/// <summary>
/// Provides a simple list of RadioButtons for entity controls.
/// </summary>
/// <typeparam name="TValue">The type of the items displayed in the list.</typeparam>
public abstract class EntityRadioButtonListBase<TValue> : EntityControlBase<TValue>
    {
    private readonly FlowLayoutPanel _flp;
    private readonly ObservableList<TValue> _items = new ObservableList<TValue>();
    private readonly Dictionary<TValue, RadioButton> _radioButtonsByValues = new Dictionary<TValue, RadioButton>();

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityRadioButtonListBase{TValue}"/> class.
    /// </summary>
    public EntityRadioButtonListBase()
        : base()
        {
        _flp = new FlowLayoutPanel() { Dock = DockStyle.Fill };
        Controls.Add(_flp);
        _items.ItemAdded += this._items_ItemAdded;
        _items.ItemRemoved += this._items_ItemRemoved;
        }

    /// <summary>
    /// Gets a list of the items displayed in the list.
    /// </summary>
    public IList<TValue> Items
        {
        get { return _items; }
        }

    /// <inheritdoc/>
    protected override bool ChildCreated
        {
        get { return true; }
        }

    /// <inheritdoc/>
    protected override TValue GetValue()
        {
        // Radio buttons in the same panel uncheck each other, so normally at most one is checked.
        // When none is checked, the result is default(TValue).
        return _radioButtonsByValues.Values //
            .Where(cb => cb.Checked) //
            .Select(cb => (TValue)cb.Tag) //
            .SingleOrDefault();
        }

    /// <inheritdoc/>
    protected override void SetValue(TValue value)
        {
        this._valueChangedEventJoiner.Update(() =>
            {
            foreach (var radioButton in _radioButtonsByValues.Values)
                {
                // A value that is not among the items is not looked up here. It simply leaves
                // every button unchecked.
                radioButton.Checked = Equals(radioButton.Tag, value);
                }
            });
        }

    /// <inheritdoc/>
    protected override void ConfigureChild()
        {
        }

    private void _items_ItemAdded(object sender, ObservableList<TValue>.ItemEventArgs e)
        {
        var radioButton = ControlPool<RadioButton>.Default.PopOrCreate();

        radioButton.Text = e.Parameter.ToString();
        radioButton.Tag = e.Parameter;
        radioButton.Margin = new Padding(0);
        radioButton.AutoSize = true;
        // Checked is cleared before the handler is attached, so the reset does not call Raise.
        radioButton.Checked = false;
        radioButton.CheckedChanged += this.checkBox_CheckedChanged;

        _radioButtonsByValues[e.Parameter] = radioButton;
        _flp.Controls.Add(radioButton);

        radioButton.AttachRemoveHandler(() =>
            {
            radioButton.CheckedChanged -= checkBox_CheckedChanged;
            ControlPool<RadioButton>.Default.Push(radioButton);
            });
        }

    private void _items_ItemRemoved(object sender, ObservableList<TValue>.ItemEventArgs e)
        {
        var radioButton = _radioButtonsByValues[e.Parameter];

        // The item must be mapped, or the lookup throws. The button leaves the panel before its
        // mapping is removed.
        radioButton.Parent.Controls.Remove(radioButton);
        _radioButtonsByValues.Remove(e.Parameter);
        }

    private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
        // A selection change fires CheckedChanged on both the newly checked button and the
        // unchecked one, so Raise runs twice for each change.
        this._valueChangedEventJoiner.Raise();
        }
    }
