/*
 * Evaluation context exposing global variables by name.
 */
namespace MisaZo.Expressions {
    using System;
    using System.Collections.Generic;

    public class GlobalVariableEvaluationContext : IExpressionContext {
        private readonly Dictionary<String, Object?> _globalVariables;

        public GlobalVariableEvaluationContext() {
            _globalVariables = new Dictionary<String, Object?>();
        }

        public GlobalVariableEvaluationContext(Dictionary<String, Object?> globalVariables) {
            // The caller's dictionary is kept as is, so changes through GlobalVariables are seen
            // by the caller and vice versa.
            _globalVariables = globalVariables;
        }

        public IDictionary<String, Object?> GlobalVariables => _globalVariables;
    }
}
