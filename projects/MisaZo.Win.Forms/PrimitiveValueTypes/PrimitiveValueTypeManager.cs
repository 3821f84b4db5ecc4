/*
 * Holds factories for the available value editors, in the order String, Integer, Decimal, Boolean,
 * Time span, Date/time. Each factory call builds a fresh editor, and callers can add or remove
 * factories through the mutable list. Default is a shared instance.
 */
using System;
using System.Collections.Generic;
using MisaZo.Win.Forms.Interfaces;

namespace MisaZo.Win.Forms.PrimitiveValueTypes
{
    public class PrimitiveValueTypeManager
    {
        public static readonly PrimitiveValueTypeManager Default = new PrimitiveValueTypeManager();

        public IList<Func<IPrimitiveValueType>> TypeCreators { get; private set; }

        public PrimitiveValueTypeManager()
        {
            TypeCreators = new List<Func<IPrimitiveValueType>>();

            TypeCreators.Add(() => new StringPrimitiveValueType());
            TypeCreators.Add(() => new IntegerPrimitiveValueType());
            TypeCreators.Add(() => new DecimalPrimitiveValueType());
            TypeCreators.Add(() => new BooleanPrimitiveValueType());
            TypeCreators.Add(() => new TimeSpanPrimitiveValueType());
            TypeCreators.Add(() => new DateTimePrimitiveValueType());
        }
    }
}
