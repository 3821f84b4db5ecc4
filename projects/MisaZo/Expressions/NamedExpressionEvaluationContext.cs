/*
 * Evaluation context holding named parameter values in a dictionary it creates empty; callers fill
 * and read it through NamedParameters.
 */
namespace MisaZo.Expressions {
    using System;
    using System.Collections.Generic;

    public class NamedExpressionEvaluationContext : IExpressionContext {
        private readonly Dictionary<String, Object?> _namedParameters =
            new Dictionary<String, Object?>();

        public IDictionary<String, Object?> NamedParameters {
            get {
                return _namedParameters;
            }
        }
    }
}
