/*
 * Turns a template with {…} placeholders into a reusable function that returns text. The template
 * is parsed once into literal and placeholder parts, and each part becomes an append action;
 * property getters are fetched at creation time. The returned function only runs those actions in
 * order on a new StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MisaZo.Types;

namespace MisaZo.PropertiesAccessors
{
	public class TemplateEvaluatorFactory
	{
        /// <summary>
        /// Settable from outside only; each factory creates its own manager unless one is assigned.
        /// </summary>
        public PropertyPathAccessorManager PropertyPathEvaluatorManager { protected get; set; } = new PropertyPathAccessorManager();

        public Func<object, string> CreateEvaluator(Type type, string template)
        {
            var placeHolderParser = new PlaceHolderParser { StartToken = "{", EndToken = "}" };
            var actions = new List<Action<object, StringBuilder>>();
            // e.g. "Id {Id}!" becomes three actions, and for an object whose Id is 7 the function
            // returns "Id 7!". Parts of any other kind add nothing.
            foreach (var part in placeHolderParser.Parse(template))
            {
                if (part is PlaceHolderParser.LiteralPart literalPart)
                {
                    CreateEvaluator_Literal(actions, literalPart);
                    continue;
                }
                if (part is PlaceHolderParser.PlaceHolderPart placeHolderPart)
                {
                    CreateEvaluator_PlaceHolder(type, actions, placeHolderPart);
                    continue;
                }
            }
            return (o) =>
            {
                var sb = new StringBuilder();
                foreach (var t in actions) t(o, sb);
                return sb.ToString();
            };
        }

        private void CreateEvaluator_Literal(List<Action<object, StringBuilder>> actions, PlaceHolderParser.LiteralPart literalPart) => actions.Add((o, sb) => sb.Append(literalPart.Value));

        private void CreateEvaluator_PlaceHolder(Type type, List<Action<object, StringBuilder>> actions, PlaceHolderParser.PlaceHolderPart placeHolderPart)
        {
            var propertyPathEvaluator = this.PropertyPathEvaluatorManager.GetGetter(type, placeHolderPart.Field);
            // StringBuilder.Append(object) appends nothing for null, so a null property value
            // leaves the placeholder empty.
            actions.Add((o, sb) => sb.Append(propertyPathEvaluator(o)));
        }
    }
}
