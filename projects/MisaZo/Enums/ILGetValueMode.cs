namespace MisaZo.Enums
{
	/// <summary> Whether an IL value is pushed as a value or, for a value type, as its address. </summary>
	public enum ILGetValueMode
	{
		/// <summary>
		/// ByValue is 0, so it is the default value of this enum.
		/// </summary>
		ByValue,
		ByRef,
	}
}
