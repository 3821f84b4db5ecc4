using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;

namespace MisaZo.Helpers {
    public static partial class CloneHelper {

        // The destination gets a new dictionary of the source's type holding the same keys and values.
        static void CreateAction_Dictionary(ILGenerator il, Type type) {
            CreateAction_CloneIfNotNull(il, type, () => {
                il.Emit(OpCodes.Call, typeof(CloneHelper).GetMethod(nameof(CloneDictionary), BindingFlags.Static | BindingFlags.NonPublic));
            });
        }

        static IDictionary CloneDictionary(IDictionary source) {
            // Needs a parameterless constructor on the source's type. Keys and values are shared,
            // not cloned, and a comparer given to the source's constructor is not passed here.
            var res = (IDictionary) Activator.CreateInstance(source.GetType());
            foreach(DictionaryEntry entry in source)
                res.Add(entry.Key, entry.Value);
            return res;
        }
    }
}
