using System;

namespace MisaZo.Win.Attributes
{
	/// <summary> Marks a string property that is edited in a text box of several lines. </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class MultiLineTextAttribute : Attribute
	{
	}
}
