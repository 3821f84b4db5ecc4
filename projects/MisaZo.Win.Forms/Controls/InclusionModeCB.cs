/*
 * A combo box for choosing an InclusionMode value, built on the enum combo base.
 */
using MisaZo.Enums;

namespace MisaZo.Win.Forms.Controls
{
    public class InclusionModeCB : EnumComboBoxBase<InclusionMode>
    {
    }
}
