using System;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// A row with no column bound to Name also counts as empty.
/// </summary>
public static class _DataGridViewRow_Extensions
{
	/// <summary> Whether the row's cell bound to a Name property is empty. </summary>
	public static bool IsNameEmpty(this DataGridViewRow This)
		=> string.IsNullOrWhiteSpace(Convert.ToString(This.Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.OwningColumn.DataPropertyName == "Name")?.Value));
}
