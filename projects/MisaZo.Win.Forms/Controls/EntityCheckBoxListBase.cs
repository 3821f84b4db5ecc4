/*
 * An entity control whose value is the set of checked items. Adding to or removing from Items
 * creates or removes a checkbox in a flow panel. A dictionary maps each value to its checkbox, so
 * GetValue and SetValue can read and set check states. Because ChildCreated is always true, Value
 * goes straight to these methods.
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
/// Provides a simple list of CheckBoxes for entity controls.
/// </summary>
/// <typeparam name="TValue">The type of the items displayed in the list.</typeparam>
public abstract class EntityCheckBoxListBase<TValue> : EntityControlBase<IEnumerable<TValue>>
	{
	private readonly FlowLayoutPanel _flp;
	private readonly ObservableList<TValue> _items = new ObservableList<TValue>();
	private readonly Dictionary<TValue, CheckBox> _checkBoxesByValues = new Dictionary<TValue, CheckBox>();

	/// <summary>
	/// Initializes a new instance of the <see cref="EntityCheckBoxListBase{TValue}"/> class.
	/// </summary>
	public EntityCheckBoxListBase()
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
    protected override IEnumerable<TValue> GetValue()
        {
        return _checkBoxesByValues.Values //
            .Where(cb => cb.Checked) //
            .Select(cb => (TValue)cb.Tag);
        }

    /// <inheritdoc/>
    protected override void SetValue(IEnumerable<TValue> value)
        {
        this._valueChangedEventJoiner.Update(() =>
            {
            foreach (var checkBox in _checkBoxesByValues.Values)
                checkBox.Checked = false;

            // Every value must already be in Items and the sequence must not be null, or the
            // dictionary lookup or the loop throws.
            foreach (var v in value)
                _checkBoxesByValues[v].Checked = true;
            });
        }

    /// <inheritdoc/>
    protected override void ConfigureChild()
        {
        }

	private void _items_ItemAdded(object sender, ObservableList<TValue>.ItemEventArgs e)
		{
        var checkBox = ControlPool<CheckBox>.Default.PopOrCreate();

        checkBox.Text = e.Parameter.ToString();
        checkBox.Tag = e.Parameter;
        checkBox.Margin = new Padding(0);
        // Checked is reset before CheckedChanged is hooked, so the reset does not call Raise.
        checkBox.Checked = false;
        checkBox.CheckedChanged += this.checkBox_CheckedChanged;

		// Adding an equal item again replaces its mapping.
		_checkBoxesByValues[e.Parameter] = checkBox;
		_flp.Controls.Add(checkBox);

        checkBox.AttachRemoveHandler(() =>
            {
            checkBox.CheckedChanged -= checkBox_CheckedChanged;
            ControlPool<CheckBox>.Default.Push(checkBox);
            });
        }

    private void _items_ItemRemoved(object sender, ObservableList<TValue>.ItemEventArgs e)
        {
		var checkBox = _checkBoxesByValues[e.Parameter];

		// The checkbox leaves its parent panel before its mapping is dropped. The item must have
		// been mapped, or the lookup throws.
		checkBox.Parent.Controls.Remove(checkBox);
		_checkBoxesByValues.Remove(e.Parameter);
        }

    private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
        // SetValue's own toggles reach this handler inside the joiner's Update call.
        this._valueChangedEventJoiner.Raise();
        }
    }
