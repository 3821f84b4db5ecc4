namespace MisaZo.Win.Forms.Controls;

using System;
using MisaZo.Helpers;

/// <summary>
/// An implementation of <see cref="EntityComboBoxBase{T}"/> where TValue is a nullable Enum.
/// </summary>
public class EnumComboBoxBase<TEnum> : EntityComboBoxBase<TEnum?>
    where TEnum : struct, Enum
    {
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumComboBoxBase{T}"/> class.
    /// </summary>
    public EnumComboBoxBase()
        : base()
        { }

    /// <inheritdoc/>
    protected override void ConfigureChild()
        {
        // The base adds the child first, so Child exists before items are filled.
        base.ConfigureChild();

        this._valueChangedEventJoiner.Update(() =>
            {
            var values = EnumHelper.GetValues<TEnum>();

            // BeginUpdate suspends redrawing while the items are added.
            Child.BeginUpdate();

            foreach (var value in values)
                this.Items.Add(value);

            Child.EndUpdate();
            });
        }

    /// <inheritdoc/>
    protected override TEnum? GetValue()
        {
        // The cast to TEnum? maps a null selection to null.
        return (TEnum?)Child.GetSelectedItem();
        }

    /// <inheritdoc/>
    protected override void SetValue(TEnum? value)
        {
        Child.SetSelectedItem(value);
        }
    }
