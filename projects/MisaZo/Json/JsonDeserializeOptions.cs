/*
 * Settings read by JsonDeserializer: whether unknown JSON properties are skipped instead of
 * throwing, and whether property names are matched after lowercasing.
 */
using System;
using System.Collections.Generic;

namespace MisaZo.Json
{
    public class JsonDeserializeOptions
    {
        public bool IgnoreMissingProperties { get; set; }
        public bool PropertyNamesCaseInsensitive { get; set; }

        public Dictionary<Type, List<Type>> ChildTypesByBaseType { get; set; } = new Dictionary<Type, List<Type>>();
    }
}
