/*
 * Supplies typeof(T) as the reflected type to BaseReflectionPropertiesAccessor.
 */
using System;

namespace MisaZo {
    public class ReflectionPropertiesAccessor<T> : BaseReflectionPropertiesAccessor<T> {
        protected override Type Type => typeof(T);
    }
}
