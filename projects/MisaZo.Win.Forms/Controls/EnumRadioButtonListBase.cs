namespace MisaZo.Win.Forms.Controls;

using System.Windows.Forms;

/// <summary>
/// An implementation of <see cref="EntityRadioButtonListBase{T}"/> where TValue is Enum.
/// </summary>
public class EnumRadioButtonListBase<TEnum> : EntityRadioButtonListBase<TEnum>
    {
    /// <summary>
    /// Initializes a new instance of the <see cref="EnumRadioButtonListBase{T}"/> class.
    /// </summary>
    public EnumRadioButtonListBase()
        : base()
        {
        // Every declared member, including zero, becomes an option in magnitude order.
        foreach (var value in System.Enum.GetValues(typeof(TEnum)))
            this.Items.Add((TEnum)value);
        }
    }
