namespace MisaZo.PropertiesAccessors
{
	/// <summary> The text of an item for a list control: a "{Path} and {Other}" template or a plain property path, evaluated against the item. </summary>
	public static class TemplateEvaluationHelper
	{
		private static readonly TemplateEvaluatorManager _manager = new TemplateEvaluatorManager();

		/// <summary>
		/// A null item gives "". The evaluator is picked by the item's runtime type and the
		/// template.
		/// </summary>
		public static string EvaluateTemplateOrPropertyPath(object item, string templateOrPropertyPath)
			=> item == null ? "" : _manager.GetTemplateOrPropertyPathEvaluator(item.GetType(), templateOrPropertyPath)(item);
	}
}
