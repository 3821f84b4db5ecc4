/*
 * Serializes object graphs to a binary stream and reads them back, walking readable and writable
 * properties by reflection in name order. Every reference or nullable value is preceded by a
 * one-byte preamble: null, a back-reference id, "same as the declared type", or a type descriptor.
 * A descriptor is built from a fixed primitive table or from an index into this serializer's
 * message-type list. Each class instance gets an Int32 id the first time it is written, so shared
 * references and cycles become back-references and read back as the same instance. Writer and
 * reader need serializers built from the same message-type set, because descriptor indexes depend
 * on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MisaZo.Comparers;
using MisaZo.Helpers;
using MisaZo.Interfaces;

namespace MisaZo.Types
{
    public class BinarySerializer : ISerializer
    {
        /// <summary>
        /// Preamble byte values; any byte from CustomTypeStartPrimitive upward means
        /// CustomTypeStartPrimitive plus an index into _types, so these values and the order of
        /// _types are both part of the wire format.
        /// </summary>
        private enum PreambleType : byte
        {
            Null = 0,
            Id,
            ExpectedType,
            CustomTypeMessage,
            CustomTypeStartPrimitive,
        }

        /// <summary>
        /// Positions in this table are written as type codes (byte = 4 + index): string is 6,
        /// List&lt;&gt; is 8, Array is 12. Reordering or inserting entries changes how data already
        /// written is read.
        /// </summary>
        private static readonly Type[] _types = new Type[] {
            typeof(int),
            typeof(long),
            typeof(string),
            typeof(byte),
            typeof(List<>),
            typeof(DateTime),
            typeof(TimeSpan),
            typeof(bool),
            typeof(Array),
            typeof(float),
            typeof(double),
            typeof(decimal),
            typeof(Guid),
        };

        /// <summary>
        /// Reverse lookup from a table type to its index; also used to keep these types out of the
        /// message-type list.
        /// </summary>
        private static readonly Dictionary<Type, byte> _typesReverse = _types
            .Select((t, i) => new KeyValuePair<Type, byte>(t, (byte)i))
            .ToDictionary();

        /// <summary>
        /// Shared cache of computed message-type lists, keyed by the set of root types regardless
        /// of order: equality ignores order and XOR of element hashes is order-independent.
        /// Serializers created with the same types in any order therefore share one array and agree
        /// on indexes.
        /// </summary>
        private static readonly Dictionary<Type[], Type[]> _allUsedTypes = new Dictionary<Type[], Type[]>(
            new DelegateEqualityComparer<Type[]>(
                (x, y) => x.SequenceEqualAnyOrder(y),
                x => x.Xor(t => t.GetHashCode())
            )
        );

        /// <summary>
        /// A type's position in this array is the byte written after CustomTypeMessage.
        /// </summary>
        private readonly Type[] _messageTypes;

        /// <summary>
        /// Per-type cache of property lists sorted by name, filled by ForEachProperty.
        /// </summary>
        private static readonly Dictionary<Type, PropertyInfo[]> _propertiesByType = new Dictionary<Type, PropertyInfo[]>();

        public BinarySerializer(Type[] messageTypes)
        {
            // The result of GetAllUsedTypes is filtered to drop primitive-table types, which
            // WriteValue_Type encodes by their short code instead.
            _messageTypes = _allUsedTypes.GetByKeyOrAdd(
                messageTypes,
                () => messageTypes.GetAllUsedTypes().Where(t => !_typesReverse.ContainsKey(t)).ToArray()
            );
        }

        public void Write(Stream stream, object value)
        {
            // Compares by reference (== on object operands), so two distinct objects that are
            // Equals-equal still get separate ids, while one instance reached twice is written
            // once.
            Dictionary<object, int> processed = new Dictionary<object, int>(new DelegateEqualityComparer<object>((x, y) => x == y, x => x.GetHashCode()));
            // The root is declared as object, so a non-null root of any other runtime type carries
            // a full type descriptor.
            WriteValue(new BinaryWriter(stream), processed, typeof(object), value);
        }

        public object Read(Stream stream)
        {
            // Maps each id to the instance built for it, filled in the same order the writer
            // assigned ids.
            Dictionary<int, object> processed = new Dictionary<int, object>();
            object result = ReadValue(new BinaryReader(stream), processed, null, typeof(object));
            return result;
        }

        /// <summary>
        /// Visits properties in a fixed name order, which keeps WriteObject and ReadObject aligned:
        /// both pass the object's runtime type and handle one value per visited property.
        /// </summary>
        private static void ForEachProperty(Type type, Action<IPropertiesAccessor<object>, PropertyInfo> iteration)
        {
            IPropertiesAccessor<object> accessor = AccessorManager.GetAccessor(type);
            PropertyInfo[] properties = _propertiesByType.GetByKeyOrAdd(
                type,
                () => accessor.GetProperties()
                    .Select(kvp => kvp.Value)
                    .OrderBy(p => p.Name)
                    .ToArray()
            );
            foreach ( PropertyInfo prop in properties )
            {
                // Skipped properties (not both readable and writable, name starting with
                // "Generic", or marked Obsolete) are neither written nor read, so on read they
                // keep whatever NewObjectHelper.Create left in them.
                if ( !(prop.CanRead && prop.CanWrite && !prop.Name.StartsWith("Generic"))
                    || prop.GetCustomAttributesCached(typeof(ObsoleteAttribute), true).Length > 0 )
                    continue;

                iteration(accessor, prop);
            }
        }

        private object ReadObject(BinaryReader reader, Dictionary<int, object> processed, int id, Type type)
        {
            object obj = NewObjectHelper.Create(type);
            // Registered before any property is read so a property that refers back to this
            // object, as in a cycle, finds it through an Id preamble.
            processed[id] = obj;

            ForEachProperty(
                obj.GetType(),
                (accessor, prop) =>
                {
                    // The current value is passed on so a collection already present on the new
                    // object is filled in place instead of replaced.
                    object oldValue = accessor.GetValue(obj, prop.Name);
                    object value = ReadValue(reader, processed, oldValue, prop.PropertyType);
                    accessor.SetValue(obj, prop.Name, value);
                }
            );
            return obj;
        }

        /// <summary>
        /// Mirror of WriteValue: for reference and nullable types it consumes the preamble, then an
        /// id if the resolved type is a class, then the payload chosen by the resolved type.
        /// Non-nullable value types have no preamble because the writer skips it for them.
        /// </summary>
        private object ReadValue(
            BinaryReader reader,
            Dictionary<int, object> processed,
            object oldValue,
            Type type
        )
        {
            // -1 marks values that carry no id, such as value types and nullable payloads.
            int id = -1;
            object value;

            // It's either null or a Type object enum, reading which would return 0
            if ( !type.IsValueType || type.IsNullable() )
            {
                byte typeByte = reader.ReadByte();
                switch ( (PreambleType)typeByte )
                {
                    case PreambleType.Null:
                        return null;

                    case PreambleType.Id:
                        int preambleId = reader.ReadInt32();
                        // The referenced object was read earlier in this stream, or is still being
                        // filled when the reference forms a cycle.
                        return processed[preambleId];

                    // Keeps the declared type, for example the property type.
                    case PreambleType.ExpectedType:
                        break;

                    default:
                        // Any other byte starts a type descriptor, which ReadValue_Type reads to
                        // its end.
                        type = ReadValue_Type(reader, typeByte);
                        break;
                }

                // Matches the writer, which emits an id only when the runtime type is a class; a
                // nullable struct or a value type boxed under object has none.
                if ( type.IsClass )
                {
                    id = reader.ReadInt32();
                }
            }

            if ( type.IsNullable() )
            {
                // A Nullable<T> reaching here had an ExpectedType preamble, and its payload was
                // written as plain T.
                type = type.GetGenericArguments()[0];
            }

            if ( type == typeof(int) || type.IsEnum )
            {
                // The writer stores enums as Int32, so they are read as Int32 and converted back
                // to the declared enum type.
                int valueInt = reader.ReadInt32();
                if (type.IsEnum)
                {
                    value = Enum.ToObject(type, valueInt);
                }
                else
                {
                    value = valueInt;
                }
            }
            else if ( type == typeof(long) )
            {
                long valueLong = reader.ReadInt64();
                value = valueLong;
            }
            else if ( type == typeof(byte) )
            {
                byte valueByte = reader.ReadByte();
                value = valueByte;
            }
            else if ( type == typeof(bool) )
            {
                // BinaryWriter writes a bool as one byte, 1 for true.
                bool valueBoolean = reader.ReadByte() == 1;
                value = valueBoolean;
            }
            else if ( type == typeof(DateTime) )
            {
                long ticks = reader.ReadInt64();
                // Only ticks are stored, so the DateTime comes back with Kind Unspecified.
                value = new DateTime(ticks);
            }
            else if ( type == typeof(TimeSpan) )
            {
                long ticks = reader.ReadInt64();
                value = new TimeSpan(ticks);
            }
            else if ( type == typeof(decimal) )
            {
                decimal valueDecimal = reader.ReadDecimal();
                value = valueDecimal;
            }
            else if ( type == typeof(float) )
            {
                float valueFloat = reader.ReadSingle();
                value = valueFloat;
            }
            else if ( type == typeof(double) )
            {
                double valueDouble = reader.ReadDouble();
                value = valueDouble;
            }
            else if ( type == typeof(string) )
            {
                // The byte framing is shared with the WriteBytes helper used on the write side.
                byte[] bytes = reader.ReadBytes();
                string valueString = Encoding.UTF8.GetString(bytes);
                value = valueString;
            }
            else if ( type == typeof(Guid) )
            {
                byte[] bytes = reader.ReadBytes();
                // Guid(byte[]) accepts the byte order ToByteArray produces, so the value
                // round-trips.
                Guid valueGuid = new Guid(bytes);
                value = valueGuid;
            }
            else if ( typeof(IEnumerable).IsAssignableFrom(type) )
            {
                // Tested after string, which is also IEnumerable, so strings never take the
                // collection path.
                value = ReadCollection(reader, processed, id, oldValue, type);
            }
            else if ( !type.IsBuiltin() )
            {
                value = ReadObject(reader, processed, id, type);
            }
            else
            {
                // A built-in type outside the cases above cannot be read.
                throw new NotImplementedException();
            }

            if ( id != -1 )
            {
                // Stores the final value; objects and collections were already registered before
                // their contents were read.
                processed[id] = value;
            }
            return value;
        }

        /// <summary>
        /// Decodes a type descriptor: 3 is followed by a message-type index byte, any other value
        /// is 4 plus a _types index. Generic definitions are followed by one descriptor per
        /// argument and Array by one element descriptor, e.g. List&lt;string&gt; is 8, 6 and int[]
        /// is 12, 4.
        /// </summary>
        private Type ReadValue_Type(BinaryReader reader, int typeByte)
        {
            Type type;
            switch ( typeByte )
            {
                case 3:
                    typeByte = reader.ReadByte();
                    type = _messageTypes[typeByte];
                    break;

                default:
                    type = _types[typeByte - 4];
                    break;
            }

            if ( type.IsGenericType )
            {
                // The definition's argument array is used for its length; each slot is overwritten
                // with the decoded argument.
                Type[] genericArguments = type.GetGenericArguments();
                for ( int i = 0; i < genericArguments.Length; i++ )
                {
                    typeByte = reader.ReadByte();
                    genericArguments[i] = ReadValue_Type(reader, typeByte);
                }
                type = type.MakeGenericType(genericArguments);
            }
            else if ( type == typeof(Array) )
            {
                typeByte = reader.ReadByte();
                Type elementType = ReadValue_Type(reader, typeByte);
                type = elementType.MakeArrayType();
            }
            return type;
        }

        private object ReadCollection(BinaryReader reader, Dictionary<int, object> processed, int id, object oldValue, Type type)
        {
            // An Int32 count precedes the items, each read with the element type as its declared
            // type.
            int count = reader.ReadInt32();
            Type childType;
            Action<int, object> setter;
            object value;

            if ( type.IsArray )
            {
                childType = type.GetElementType();
                Array array = Array.CreateInstance(childType, count);
                value = array;
                setter = (i, item) => array.SetValue(item, i);
            }
            else
            {
                if ( type.IsGenericType )
                {
                    childType = type.GetGenericArguments()[0];
                }
                else
                {
                    childType = typeof(object);
                }

                // An existing collection from the property's current value is reused and items are
                // appended to it; otherwise a concrete type is constructed, and interfaces or
                // abstract types such as IEnumerable<T> get a List<T>.
                if ( oldValue == null )
                {
                    if ( type.IsClass && !type.IsAbstract )
                    {
                        value = NewObjectHelper.Create(type);
                    }
                    else
                    {
                        value = NewObjectHelper.Create(typeof(List<>).MakeGenericType(childType));
                    }
                }
                else
                {
                    value = oldValue;
                }
                // Items are added through the non-generic IList interface, so the chosen instance
                // has to implement it.
                IList list = (IList)value;
                setter = (i, item) => list.Add(item);
            }
            // Registered before the items are read so elements that refer back to this collection
            // resolve to it.
            processed[id] = value;

            for ( int i = 0; i < count; i++ )
            {
                object item = ReadValue(reader, processed, null, childType);
                setter(i, item);
            }

            return value;
        }

        /// <summary>
        /// Each property is written with its declared type, so a value of exactly that type gets
        /// the short ExpectedType preamble.
        /// </summary>
        private void WriteObject(BinaryWriter writer, Dictionary<object, int> processed, object obj)
        {
            ForEachProperty(
                obj.GetType(),
                (accessor, prop) =>
                {
                    object value = accessor.GetValue(obj, prop.Name);
                    WriteValue(writer, processed, prop.PropertyType, value);
                }
            );
        }

        private void WriteValue(BinaryWriter writer, Dictionary<object, int> processed, Type type, object value)
        {
            // Returns early when the preamble alone encodes the value, that is null or a
            // back-reference.
            if ( WriteValue_Preamble(writer, processed, type, value, out int id) )
                return;

            if (value is Enum)
            {
                // Enums go out as Int32, matching the reader's Enum.ToObject.
                value = Convert.ChangeType(value, typeof(int));
            }

            switch (value)
            {
                case int valueInt:
                    writer.Write(valueInt);
                    break;

                case long valueLong:
                    writer.Write(valueLong);
                    break;

                case byte valueByte:
                    writer.Write(valueByte);
                    break;

                case bool valueBoolean:
                    writer.Write(valueBoolean);
                    break;

                case DateTime dt:
                    writer.Write(dt.Ticks);
                    break;

                case TimeSpan ts:
                    writer.Write(ts.Ticks);
                    break;

                case decimal valueDecimal:
                    writer.Write(valueDecimal);
                    break;

                case float valueFloat:
                    writer.Write(valueFloat);
                    break;

                case double valueDouble:
                    writer.Write(valueDouble);
                    break;

                case Guid g:
                    writer.WriteBytes(g.ToByteArray());
                    break;

                case string valueString:
                    byte[] bytes = Encoding.UTF8.GetBytes(valueString);
                    writer.WriteBytes(bytes);
                    break;

                // Listed after string so strings keep their own UTF-8 encoding.
                case IEnumerable enumerable:
                    WriteCollection(writer, processed, enumerable);
                    break;

                default:
                    // Objects are written property by property, and nested values recurse through
                    // WriteValue.
                    if ( !value.GetType().IsBuiltin() )
                    {
                        WriteObject(writer, processed, value);
                    }
                    else
                    {
                        throw new NotImplementedException();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns true when nothing should follow the preamble. id receives the new object id for
        /// class instances and stays 0 otherwise; a non-null Nullable&lt;T&gt; always uses
        /// ExpectedType because its payload type is known.
        /// </summary>
        private bool WriteValue_Preamble(BinaryWriter writer, Dictionary<object, int> processed, Type type, object value, out int id)
        {
            id = 0;
            if ( type.IsNullable() )
            {
                if ( value == null )
                {
                    writer.Write((byte)PreambleType.Null);
                    return true;
                }
                // No id follows, because the reader does not read one for Nullable<T>.
                writer.Write((byte)PreambleType.ExpectedType);
            }
            else if ( type.IsValueType )
            {
                // Plain value types carry no preamble at all.
                return false;
            }
            else if ( value == null )
            {
                writer.Write((byte)PreambleType.Null);
                return true;
            }
            else if ( processed.TryGetValue(value, out id) )
            {
                writer.Write((byte)PreambleType.Id);
                writer.Write(id);
                return true;
            }
            else
            {
                Type valueType = value.GetType();
                if ( type == valueType )
                {
                    writer.Write((byte)PreambleType.ExpectedType);
                }
                else
                {
                    WriteValue_Type(writer, valueType);
                }

                if ( valueType.IsClass )
                {
                    // Ids are handed out as 0, 1, 2, ... in write order, the same order in which
                    // the reader stores them.
                    processed[value] = id = processed.Count;
                    writer.Write(id);
                }
            }

            return false;
        }

        /// <summary>
        /// Writes a descriptor in the form ReadValue_Type decodes: an array becomes Array plus its
        /// element type, and a constructed generic becomes its definition plus each argument,
        /// recursively.
        /// </summary>
        private void WriteValue_Type(BinaryWriter writer, Type valueType)
        {
            Type[] genericArgs = new Type[0];
            if ( valueType.IsArray )
            {
                genericArgs = new Type[] { valueType.GetElementType() };
                valueType = typeof(Array);
            }
            else if ( valueType.IsGenericType )
            {
                genericArgs = valueType.GetGenericArguments();
                valueType = valueType.GetGenericTypeDefinition();
            }

            if ( _typesReverse.ContainsKey(valueType) )
            {
                // E.g. string, at index 2, is written as 6.
                writer.Write((byte)(PreambleType.CustomTypeStartPrimitive + _typesReverse[valueType]));
            }
            else
            {
                // A type in neither table cannot be described; the index is written as a single
                // byte after CustomTypeMessage.
                int index = _messageTypes.IndexOf(valueType);
                if ( index == -1 )
                    throw new Exception("Unknown message type, can't serialize.");

                writer.Write(new byte[] { (byte)PreambleType.CustomTypeMessage, (byte)index });
            }

            foreach ( Type type in genericArgs )
            {
                WriteValue_Type(writer, type);
            }
        }

        /// <summary>
        /// Writes an Int32 count, then each item with the element type as declared type, so items
        /// of exactly that type take the ExpectedType preamble.
        /// </summary>
        private void WriteCollection(BinaryWriter writer, Dictionary<object, int> processed, IEnumerable enumerable)
        {
            Type type = enumerable.GetType();
            Type genericArg;
            int count;

            if ( type.IsArray )
            {
                genericArg = type.GetElementType();
                count = ((Array)enumerable).Length;
            }
            else
            {
                if ( enumerable is ICollection collection )
                {
                    count = collection.Count;
                }
                else
                {
                    // Without ICollection the sequence is enumerated once to count and again to
                    // write, so both passes must yield the same items.
                    count = 0;
                    foreach (object item in enumerable)
                        count++;
                }

                if ( type.IsGenericType )
                {
                    genericArg = type.GetGenericArguments()[0];
                }
                else
                {
                    // Non-generic collections declare their items as object, so each item carries
                    // its own type descriptor.
                    genericArg = typeof(object);
                }
            }
            writer.Write(count);
            foreach ( object value in enumerable )
            {
                WriteValue(writer, processed, genericArg, value);
            }
        }
    }
}
