/*
 * Reads JSON from an IJsonReader into CLR objects by reflection. Deserialize dispatches each
 * value: first to the DeserializeNeeded event, then to the global special deserializers, then to
 * dictionary, builtin, enumerable or object handling, and those handlers call Deserialize again
 * for nested values. All handlers follow one cursor rule: they start on the value's first token
 * and return with the reader on its last token, and the caller calls Read to move on. Special
 * deserializers and abstract-type mappings are static and shared by every instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MisaZo.Events;
using MisaZo.Helpers;
using MisaZo.Types;

namespace MisaZo.Json
{
    public class JsonDeserializer : IJsonDeserializer
    {
        /// <summary>
        /// Shared by every instance and checked in list order; the first one that accepts the type
        /// wins.
        /// </summary>
        private static readonly IList<IJsonSpecialDeserializer> _deserializers;
        private static readonly Dictionary<Type, Type> _upgradedTypes;

        public static IList<IJsonSpecialDeserializer> DeserializersGlobal => _deserializers;
        /// <summary>
        /// Chooses the concrete type for an abstract type whose JSON object has no '_Type'
        /// pseudo-property; a later call for the same abstract type replaces the earlier mapping.
        /// </summary>
        public static void AddUpgradedType(Type abstractType, Type concreteType)
        {
            _upgradedTypes[abstractType] = concreteType;
        }

        static JsonDeserializer()
        {
            _deserializers = new List<IJsonSpecialDeserializer>();
            _upgradedTypes = new Dictionary<Type, Type>();
            DeserializersGlobal.Add(new IPAddressSerializer());
            DeserializersGlobal.Add(new UriSerializer());
        }

        public JsonDeserializeOptions Options { get; set; } = new JsonDeserializeOptions();

        public JsonDeserializer()
        {
        }

        public event EventHandler<JsonPropertyNameNeededEventArgs> PropertyNameNeeded;
        public event EventHandler<DeserializeEventArgs> DeserializeNeeded;
        public event EventHandler<DeserializeEventArgs> ObjectDeserializeNeeded;
        public event EventHandler<DeserializeCompleteEventArgs> ObjectDeserializeComplete;

		public T Deserialize<T>(IJsonReader reader) => (T)Deserialize(reader, typeof(T));

        public object Deserialize(IJsonReader reader, Type type)
        {
	        var deserializeArgs = new DeserializeEventArgs(reader, type);
	        // Handlers get the first chance. One that sets Handled must leave the reader on the
	        // value's last token, because the caller reads past it next.
	        DeserializeNeeded?.Invoke(this, deserializeArgs);
	        if (deserializeArgs.Handled) return deserializeArgs.Value;

	        foreach (var deserializer in DeserializersGlobal) if (deserializer.IsDeserializable(reader, type)) return deserializer.Deserialize(this, reader, type);

	        // Dictionaries are tested before the IEnumerable branch because IDictionary derives
	        // from IEnumerable. An IDictionary<K,V> interface cannot be instantiated, so
	        // Dictionary<K,V> with the same arguments is built instead.
	        if (typeof(IDictionary).IsAssignableFrom(type) || typeof(IDictionary<,>).IsGenericDefinitionOf(type))            return Deserialize_Dictionary(reader, typeof(IDictionary<,>).IsGenericDefinitionOf(type) ? typeof(Dictionary<,>).MakeGenericType(type.GetGenericArguments()) : type);
	        // For object targets the token decides the shape: an object becomes Dictionary<string,
	        // object>, an array becomes List<object>, and any other token falls through.
	        if (type == typeof(object) && reader.TokenType == JsonToken.StartObject)            return Deserialize_Dictionary(reader, typeof(Dictionary<string, object>));
	        if (type == typeof(object) && reader.TokenType == JsonToken.StartArray )           return Deserialize_Enumerable(reader, typeof(List<object>));

			// Builtins are tested before IEnumerable, so a builtin type that also implements
			// IEnumerable is read as one value.
			if (type.MatchesOrIsNullableOfMatch(t => t.IsBuiltin()))                            return Deserialize_Builtin(reader, type);

			if (typeof(IEnumerable).IsAssignableFrom(type))                                     return Deserialize_Enumerable(reader, type);

			return Deserialize_Object(reader, type);
        }

        /// <summary>
        /// Converts a raw token value to the target type. Integral enum values are narrowed to int
        /// before Enum.ToObject, and enum strings go through Enum.Parse. DateTime becomes Date, and
        /// a null or empty string becomes Guid.Empty. Anything else uses Convert.ChangeType, e.g.
        /// long 5 becomes int 5.
        /// </summary>
        public virtual object ResolveBuiltinValue(Type type, object value)
        {
	        var str = value as string;

	        if (type.IsEnum)
	        {
		        if (value is long intValue) return Enum.ToObject(type, (int)intValue);
		        if (str != null) return Enum.Parse(type, str);
	        }

	        if (type == typeof(Date) && value is DateTime dateTimeValue) return dateTimeValue.GetDate();
	        if (type == typeof(Guid))
	        {
		        if (!string.IsNullOrEmpty(str)) return Guid.Parse(str);
		        return Guid.Empty;
	        }

	        return Convert.ChangeType(value, type);
        }

        protected virtual object Deserialize_Builtin(IJsonReader reader, Type type)
        {
	        // Returning before any conversion lets nullable and reference targets receive null for
	        // a JSON null.
	        if (reader.TokenType == JsonToken.Null) return null;

	        type = type.GetTypeOrNullableType();
	        var value = reader.Value;
	        return ResolveBuiltinValue(type, value);
        }

        private object Deserialize_Dictionary(IJsonReader reader, Type type)
        {
	        if (reader.TokenType == JsonToken.Null) return null;

	        reader.Read(JsonToken.StartObject);
	        // Key and value types are the target's two generic arguments, so the type must be a
	        // constructed generic dictionary.
	        var keyType = type.GetGenericArguments()[0];
	        var valueType = type.GetGenericArguments()[1];

            var result = (IDictionary)NewObjectHelper.Create(type);
	        while (reader.TokenType != JsonToken.EndObject)
	        {
		        // Property names are converted to the key type, e.g. "5" becomes int 5 for
		        // Dictionary<int, T>. The first Read moves onto the value, and the second moves
		        // past it to the next name or EndObject.
		        var key = Convert.ChangeType(reader.Value, keyType);
		        reader.Read();
		        var value = this.Deserialize(reader, valueType);
		        reader.Read();

		        result.Add(key, value);
	        }

	        return result;
        }

        protected virtual object Deserialize_Enumerable(IJsonReader reader, Type type)
        {
	        if (reader.TokenType == JsonToken.Null) return null;

	        reader.Read(JsonToken.StartArray);
	        // The element type comes from the array or from the first generic argument, e.g. int
	        // for int[] or List<int>.
	        var itemType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];

	        // Interface targets are swapped for creatable classes: IList<T> becomes List<T> and
	        // ISet<T> becomes Set<T>.
	        if      (typeof(IList<>).IsGenericDefinitionOf(type)) type = typeof(List<>).MakeGenericType(itemType);
	        else if (typeof(ISet<> ).IsGenericDefinitionOf(type)) type = typeof(  Set<>).MakeGenericType(itemType);

	        // Arrays cannot grow, so items are gathered in an ArrayList and copied to a typed
	        // array at the end. Collections that do not implement IList are filled through a
	        // reflected Add(itemType) method.
	        var created = type.IsArray ? new ArrayList() : NewObjectHelper.Create(type);
	        var result = created as IList;
	        var addMethod = result == null ? type.GetMethod("Add", new[] { itemType }) : null;

	        while (reader.TokenType != JsonToken.EndArray)
	        {
		        var item = this.Deserialize(reader, itemType);
		        reader.Read();

		        if (result != null) result.Add(item);
		        else addMethod.Invoke(created, new[] { item });
	        }

	        reader.Expect(JsonToken.EndArray);

	        // e.g. [1,2] read as int[] gathers two items, and ToArray(typeof(int)) returns an
	        // int[] of length 2.
	        if (type.IsArray)
	        {
		        var arrayList = (ArrayList)result;
		        return arrayList.ToArray(itemType);
	        }
	        return created;
        }

        protected virtual object Deserialize_Object(IJsonReader reader, Type type)
        {
	        // Lets a handler take over construction for this type, including for a JSON null.
	        var deserializeArgs = new DeserializeEventArgs(reader, type);
	        ObjectDeserializeNeeded?.Invoke(this, deserializeArgs);
	        if (deserializeArgs.Handled) return deserializeArgs.Value;

	        object result;

	        if (reader.TokenType != JsonToken.Null)
	        {
		        reader.Read(JsonToken.StartObject);

		        var objType = type;
		        // An abstract type needs a concrete class. The first property may be '_Type',
		        // whose value is matched by simple Name among non-abstract subclasses in all
		        // loaded assemblies; First throws if none matches. Without '_Type', an
		        // AddUpgradedType mapping is used, and if there is none a JsonException is thrown.
		        if (type.IsAbstract)
		        {
			        if (string.Equals((string)reader.Value, "_Type"))
			        {
				        // The two reads move from the '_Type' name to its value, then on to the
				        // next property name or EndObject.
				        reader.Read();
				        var typeName = (string) reader.Value;
				        reader.Read();
						objType = type.GetNonAbstractSubClasses(AppDomain.CurrentDomain.GetAssemblies()).First(t => t.Name == typeName);
			        }
			        else
			        {
				        if (!_upgradedTypes.TryGetValue(type, out objType))
				        throw new JsonException("Expecting '_Type' pseudo-property for an abstract type resolution, found '" + reader.Value + "'.");
			        }
		        }

		        var props = objType.GetPropertiesCached();
		        // With case-insensitive matching, property names and JSON names are both
		        // lowercased. ToDictionary throws if two properties end up with the same key.
		        var propertiesDict = props.ToDictionary((p) => Options.PropertyNamesCaseInsensitive ? p.Name.ToLower() : p.Name);

		        result = NewObjectHelper.Create(objType);
		        while (reader.TokenType != JsonToken.EndObject)
		        {
			        // The JSON name is captured before the lookup advances the reader, so the
			        // missing-property path can still report it.
			        var propertyName = (string)reader.Value;

			        var propertyInfo = this.Deserialize_Object_PropertyName(reader, objType, propertiesDict);

			        if (propertyInfo != null)
			        {
				        var v = this.Deserialize(reader, propertyInfo.PropertyType);
				        // A JSON null is not assigned to a value-type property, which keeps its
				        // default; an int property stays 0.
				        if (v != null || !propertyInfo.PropertyType.IsValueType)
				        {
					        propertyInfo.SetValue(result, v, null);
				        }
			        }
			        else
			        {
				        this.Deserialize_Object_MissingProperty(reader, propertyName);
			        }
			        // Moves from the value's last token to the next property name or EndObject.
			        reader.Read();
		        }
	        }
	        else result = null;

			// Also raised for a JSON null, with a null result.
			var completeArgs = new DeserializeCompleteEventArgs(reader, type, result);
	        ObjectDeserializeComplete?.Invoke(this, completeArgs);

	        return result;
        }

        /// <summary>
        /// Maps the current JSON name to a property and advances onto its value. PropertyNameNeeded
        /// handlers may rename it. A null name from a handler returns null, so the caller treats
        /// the property as missing.
        /// </summary>
        private PropertyInfo Deserialize_Object_PropertyName(IJsonReader reader, Type type, Dictionary<string, PropertyInfo> propertiesDict)
        {
	        var jsonPropertyName = (string)reader.Value;

	        string propertyName;
	        var propertyNameArgs = new JsonPropertyNameNeededEventArgs(type, jsonPropertyName);
	        PropertyNameNeeded?.Invoke(this, propertyNameArgs);
	        if (propertyNameArgs.Handled) propertyName = propertyNameArgs.Value;
	        else propertyName = jsonPropertyName;
	        if (propertyName == null) { reader.Read(); return null; }

	        var p = propertiesDict.GetByKeyOrDefault(Options.PropertyNamesCaseInsensitive ? propertyName.ToLower() : propertyName);
	        reader.Read();
			return p;
        }

		private void Deserialize_Object_MissingProperty(IJsonReader reader, string jsonPropertyName)
        {
	        // When unknown properties are not ignored, the first one stops deserialization with
	        // ArgumentOutOfRangeException.
	        if (Options.IgnoreMissingProperties)
	        {
				reader.SkipSubTree();
	        }
	        else
	        {
				throw new ArgumentOutOfRangeException("propName", "Property not found for JSON property '" + jsonPropertyName + "'.");
	        }
        }
    }
}
