/*
 * Contract for a cloneable context that exposes a dictionary of named lambda variables.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MisaZo.Interfaces
{
    public interface ICollectionEvaluationContext : ICloneable<ICollectionEvaluationContext>
    {
        IDictionary<string, object> LambdaVariables { get; }
    }
}
