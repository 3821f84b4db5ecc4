/*
 * Lets an INamedObject be written as just its Name and matched back to an instance that is read in
 * full elsewhere in the document. AfterDeserialize registers each named object in per-context
 * State. A reference read after that instance returns it directly. A reference read before it
 * queues a follow-up, which sets the property only if the instance has been registered by the time
 * the list runs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MisaZo.Attributes;
using MisaZo.Interfaces;
using MisaZo.Objects;
using MisaZo.Types;

namespace MisaZo.Xml {
    public class NamedObjectReferenceSerializer : IXmlSpecialDeserializer, IXmlSpecialSerializer {
        private class State {
            /// <summary>
            /// Registered instances keyed by runtime type, then by name; a later object with the
            /// same name replaces the earlier one.
            /// </summary>
            public readonly Dictionary<Type, Dictionary<string, INamedObject>> Instances = new Dictionary<Type, Dictionary<string, INamedObject>>();
        }

        public bool Serialize(XmlSerializer.Context context, object obj) {
            if (obj is INamedObject) {
                if (UseNameReference(context.Stack, out var _)) {
                    context.Writer.WriteString(((INamedObject)obj).Name);
                    return true;
                }
            }
            return false;
        }

        public bool Deserialize(XmlDeserializer.Context context, Type type, ref object result) {
            if (typeof(INamedObject).IsAssignableFrom(type)) {
                if (UseNameReference(context.Stack, out var propertyInfo)) {
                    INamedObject namedObject;
                    // Lookups use the requested type while registration uses the runtime type, so
                    // a reference matches only an instance of exactly that type.
                    var instances = context.GetState<State>().Instances.GetByKeyOrAdd(type);
                    var name = context.Reader.ReadContentAsString().Trim();
                    if (!string.IsNullOrEmpty(name)) {
                        if (instances.TryGetValue(name, out namedObject)) {
                            result = namedObject;
                            return true;
                        } else {
                            object targetObject = context.Stack[context.Stack.Count - 2];
                            context.FollowUpList.Add(() => {
                                if (instances.TryGetValue(name, out namedObject)) {
                                    propertyInfo.SetValue(targetObject, namedObject, null);
                                }
                            });
                        }
                    }
                }
            }
            return false;
        }
        public virtual void AfterDeserialize(XmlDeserializer.Context context, Type type, object result) {
            if (result is INamedObject namedObject) {
                if (namedObject.Name != null) {
                    context.GetState<State>().Instances.GetByKeyOrAdd(result.GetType())[namedObject.Name] = namedObject;
                }
            }
        }

        /// <summary>
        /// Walks the stack from the top down to the nearest PropertyInfo and notes any collection
        /// passed on the way. Inside a collection, a name is used only with
        /// ReferenceObjectAttribute. Directly on a property, it is used unless SubObjectAttribute
        /// is set. With no property on the stack, it is never used.
        /// </summary>
        private bool UseNameReference(List<object> stack, out PropertyInfo propertyInfo) {
            propertyInfo = null;
            bool collectionFound = false;
            for (int i = stack.Count - 1; i >= 0; i--) {
                if (stack[i] is System.Collections.IEnumerable) {
                    collectionFound = true;
                } else if (stack[i] is PropertyInfo) {
                    propertyInfo = (PropertyInfo)stack[i];
                    break;
                }
            }
            return propertyInfo != null
                && (collectionFound && propertyInfo.GetCustomAttributes(typeof(ReferenceObjectAttribute), true).Length != 0
                 || !collectionFound && propertyInfo.GetCustomAttributes(typeof(SubObjectAttribute), true).Length == 0);
        }
    }
}
