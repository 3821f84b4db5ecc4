namespace MisaZo.Win.Forms.Controls;

using System.Windows.Forms;

/// <summary>
/// An implementation of <see cref="EntityCheckBoxListBase{T}"/> where TValue is Enum.
/// </summary>
public class EnumCheckBoxListBase<TEnum> : EntityCheckBoxListBase<TEnum>
    {
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumCheckBoxListBase{T}"/> class.
    /// </summary>
    public EnumCheckBoxListBase()
        : base()
        {
        // Every declared member, including zero, is listed in magnitude order.
        foreach (var value in System.Enum.GetValues(typeof(TEnum)))
            this.Items.Add((TEnum)value);
        }
    }
