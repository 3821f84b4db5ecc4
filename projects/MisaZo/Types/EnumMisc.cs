using System;
using System.Linq;

namespace MisaZo.Types
{
	/// <summary> The values of an enum type, read once. </summary>
	public static class EnumMisc<TEnum>
	{
		/// <summary>
		/// Filled once per enum type, on first use of that type.
		/// </summary>
		public static readonly TEnum[] Values = Enum.GetValues(typeof(TEnum)).Cast<TEnum>().ToArray();
	}
}
