/*
 * Reads a dotted property path from an object through a shared, replaceable manager, giving null
 * for a null object.
 */
namespace MisaZo.PropertiesAccessors
{
	public static class PropertyPathHelper
	{
		public static PropertyPathAccessorManager PropertyPathEvaluatorManager { get; set; } = new PropertyPathAccessorManager();

		public static object GetValue(object obj, string propertyPath)
			=> obj == null ? null : PropertyPathEvaluatorManager.GetGetter(obj.GetType(), propertyPath)(obj);
	}
}
