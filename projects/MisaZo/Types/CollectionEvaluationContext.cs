/*
 * Holds named lambda variables for collection evaluation. Clone builds a new context holding the
 * same entries, so adding or removing variables in the clone leaves the original dictionary
 * unchanged, though the value objects themselves are shared.
 */
using System;
using System.Collections.Generic;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class CollectionEvaluationContext : ICollectionEvaluationContext, ICloneable<ICollectionEvaluationContext>
    {
        public IDictionary<string, object> LambdaVariables => _lambdaVariables;
        readonly Dictionary<string, object> _lambdaVariables = new Dictionary<string, object>();
        
        public virtual ICollectionEvaluationContext Clone()
        {
            var clone = new CollectionEvaluationContext();
            foreach (var pair in _lambdaVariables)
                clone._lambdaVariables[pair.Key] = pair.Value;
            return clone;
        }
    }
}
