/*
 * Hands out evaluators that turn an object into text. Templates are cached by type and text, and
 * strings without '{' are treated as a plain property path.
 */
using System;
using System.Collections.Concurrent;

namespace MisaZo.PropertiesAccessors
{
    public class TemplateEvaluatorManager
    {
        public TemplateEvaluatorFactory Factory { protected get; set; } = new TemplateEvaluatorFactory();
        /// <summary>
        /// Used only for plain property paths below; Factory keeps its own manager.
        /// </summary>
        public PropertyPathAccessorManager PropertyPathEvaluatorManager { protected get; set; } = PropertyPathHelper.PropertyPathEvaluatorManager;

        /// <summary>
        /// Entries stay for the manager's lifetime. GetOrAdd may run the factory more than once on
        /// concurrent first use, but only one result is kept.
        /// </summary>
        private readonly ConcurrentDictionary<(Type, string), Func<object, string>> _cache = new ConcurrentDictionary<(Type, string), Func<object, string>>();

        public Func<object, string> GetEvaluator(Type type, string template) => _cache.GetOrAdd((type, template), x => Factory.CreateEvaluator(x.Item1, x.Item2));


        public Func<object, string> GetTemplateOrPropertyPathEvaluator(Type type, string templateOrPropertyPath)
        {
            // Any '{' selects template handling, e.g. "{Name} x". Otherwise, as with "Name", the
            // text is a property path, and a null value becomes "".
            if (templateOrPropertyPath.Contains("{")) return GetEvaluator(type, templateOrPropertyPath);

            var propertyPathEvaluator = this.PropertyPathEvaluatorManager.GetGetter(type, templateOrPropertyPath);
            return (o) => propertyPathEvaluator(o)?.ToString() ?? "";
        }
    }
}
