namespace MisaZo.Win.Forms.Controls;

using System;
using System.Collections.Generic;
using System.Windows.Forms;
using MisaZo.Types;
using MisaZo.Win.Forms.Events;

/// <summary>
/// Provides a simple ComboBox for entity controls.
/// </summary>
/// <typeparam name="TValue">The type of the items displayed in the list.</typeparam>
public abstract class EntityComboBoxBase<TValue> : EntityControlBase<TValue, ComboBoxEx>
    {
    private readonly ObservableList<TValue> _items = new ObservableList<TValue>();
    private readonly Dictionary<TValue, CheckBox> _checkBoxesByValues = new Dictionary<TValue, CheckBox>();
    private readonly Dictionary<TValue, string> _itemTexts = new Dictionary<TValue, string>();

    /// <summary>
    /// Initializes a new instance of the <see cref="EntityComboBoxBase{TValue}"/> class.
    /// </summary>
    public EntityComboBoxBase()
        {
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

    /// <summary>
    /// Gets a dictionary containing optional labels for displayed items.
    /// If an item is not a key in this dictionary, then item's <see cref="object.ToString"/> method is called.
    /// </summary>
    public Dictionary<TValue, string> ItemTexts
        {
        get { return _itemTexts; }
        }

    /// <inheritdoc/>
    protected override TValue GetValue()
        {
        object selectedItem = Child.GetSelectedItem();
        // For a value type, no selection and an item equal to default(TValue) read the same.
        return selectedItem == null ? default(TValue) : (TValue)selectedItem;
        }

    /// <inheritdoc/>
    protected override void SetValue(TValue value)
        {
        this._valueChangedEventJoiner.Update(() =>
            {
            Child.SetSelectedItem(value);
            });
        }


    /// <inheritdoc/>
    protected override void ConfigureChild()
        {
        // Base configuration runs before the settings below.
        base.ConfigureChild();

        // DropDownList limits the choice to listed items, so the selected item is always a TValue
        // or null.
        Child.DropDownStyle = ComboBoxStyle.DropDownList;
        Child.Dock = DockStyle.Fill;
        // Labels come from ItemTexts through this event rather than from the items themselves.
        Child.ItemTextNeeded += this.Child_ItemTextNeeded;
        Child.SelectedIndexChanged += this.Child_SelectedIndexChanged;
        }

    private void _items_ItemAdded(object sender, ObservableList<TValue>.ItemEventArgs e)
        {
        // Inserting at e.Index keeps the combo box in the same order as Items.
        Child.InsertItem(e.Index, e.Parameter);
        }

    private void _items_ItemRemoved(object sender, ObservableList<TValue>.ItemEventArgs e)
        {
        Child.RemoveItem(e.Parameter);
        }

    private void Child_SelectedIndexChanged(object sender, EventArgs e)
        {
        _valueChangedEventJoiner.Raise();
        }

    /// <summary>
    /// Handles the ItemTextNeeded event of the <see cref="EntityControlBase{TValue, C}.Child"/>.
    /// </summary>
    protected virtual void Child_ItemTextNeeded(object sender, ItemTextEventArgs e)
        {
        // A null item shows as empty text. Any other item uses its ItemTexts label, or ToString
        // when it has none.
        if (e.Item == null)
            e.Text = "";
        else
            e.Text = this.ItemTexts.GetByKeyOrDefault((TValue)e.Item, () => e.Item.ToString());
        }
    }
