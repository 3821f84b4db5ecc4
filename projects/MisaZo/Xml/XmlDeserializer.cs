/*
 * Reads an XML tree from an XmlReader back into an object graph, taking each element's runtime
 * type from its "Type" attribute or from the declared type. Deserialize builds a context and calls
 * ReadStartElement, which resolves "id" back-references, picks the type and passes the element's
 * content to Do. Do offers the value to the Deserializers list first, then falls back to
 * collection, nullable, dictionary or member-by-member handling, each of which calls
 * ReadStartElement again for its child elements. The context carries the reader, a stack of the
 * objects, members and indexes being filled, and a map from id to built object that lets shared
 * and cyclic references resolve.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using MisaZo.Attributes;
using MisaZo.Events;
using MisaZo.Helpers;
using MisaZo.Objects;
using MisaZo.Types;

namespace MisaZo.Xml
{
	/// <summary>
	///   Поддерживает некоторые сложные типы.
	/// </summary>
	public class XmlDeserializer : XmlBase
	{
		/// <summary>
		/// Maps a simple assembly name to the loaded assembly of that name with the highest
		/// version; filled once in the constructor and used to rebind assembly names inside "Type"
		/// attributes.
		/// </summary>
		private readonly Dictionary<string, Assembly> _assembliesDict;
		/// <summary>
		/// Matches a comma, optional whitespace and a run of characters other than brackets and
		/// commas, captured as "Name", so each assembly part of a generic type name matches on its
		/// own.
		/// </summary>
		private static readonly Regex _rgxAssemblyNames = new Regex(RegexHelper.Text(",") + RegexHelper.ZeroOrMore(@"\s")
			+ RegexHelper.Group(RegexHelper.OneOrMore(RegexHelper.NotCharacters("[", "]", ",")), "Name"));
		/// <summary>
		/// Static, so a name resolved by one deserializer is reused by every instance; keys are the
		/// names after assembly rewriting.
		/// </summary>
		private static readonly Dictionary<string, Type> TypesCache = new Dictionary<string, Type>();

		/// <summary>
		/// Handed to special deserializers: the reader plus callbacks back into this deserializer
		/// for nested elements or values of a given type.
		/// </summary>
		public class Context : ContextBase
		{
			public XmlReader Reader = null!;
			public Func<Type, object?, object?> ReadStartElement = null!;
			/// <summary>
			/// Deserializes the content at the current position without consuming any element tags
			/// and without recording an id.
			/// </summary>
			public Func<Type, object?, object?> DeserializeValue = null!;

			public Context(Dictionary<Type, object?> state, FollowUpList followUpList) : base(state, followUpList)
			{
			}
		}

		private class ContextInternal : Context
		{
			/// <summary>
			/// Objects already built, keyed by their "id" attribute; a later element carrying the
			/// same id gets the stored object and its content is skipped.
			/// </summary>
			public readonly Dictionary<int, object?> Processed = new();

			public ContextInternal(Dictionary<Type, object?> state, FollowUpList followUpList) : base(state, followUpList)
			{
			}
		}

		/// <summary>
		/// Builds or fills a value of the given type from the content between an element's start
		/// and end tags; res is an existing value that may be reused, and id, when present, is
		/// recorded for the result.
		/// </summary>
		private object? Do(ContextInternal context, int? id, Type type, object? res)
		{
			foreach (IXmlSpecialDeserializer deserializer in Deserializers)
			{
				if (deserializer.Deserialize(context, type, ref res))
				{
					// Recorded only after the special deserializer returns, so its content cannot
					// refer back to this id.
					if (id != null) context.Processed[id.Value] = res;
					return res;
				}
			}
			// Types implementing IList, and types implementing a generic ICollection<> that are
			// not IDictionary, are read as collections; DoCollection records the id itself.
			if (typeof(IList).IsAssignableFrom(type) || type.GetInterfaces().Any(i => typeof(ICollection<>).IsGenericDefinitionOf(i)) && !typeof(IDictionary).IsAssignableFrom(type))
			{
				res = DoCollection(context, id, type, (IEnumerable?)res);
			}
			else if (type.IsNullable())
			{
				res = DoNullable(context, type);
			}
			else
			{
				// The existing value is reused only when its runtime type equals the target
				// exactly; any other value is replaced by a new instance.
				if (res == null || res.GetType() != type)
				{
					res = CreateInstance(type)!;
				}
				// Recorded before members are read, so a child element pointing back at this id
				// gets this same instance, which is how cycles resolve.
				if (id != null) context.Processed[id.Value] = res;
				if (typeof(IDictionary).IsAssignableFrom(type))
				{
					DoDictionary(context, (IDictionary)res);
				}
				else
				{
					res = DoObject(context, res)!;
				}
			}
			// Every deserializer gets this hook, but only on the fallback path; a value claimed
			// above has already returned.
			foreach (IXmlSpecialDeserializer deserializer in Deserializers)
			{
				deserializer.AfterDeserialize(context, type, res);
			}
			return res;
		}

		private object? DoNullable(ContextInternal context, Type type)
		{
			// An empty element means null; for example, <X/> read as int? gives null, and anything
			// else is read as int.
			if (context.Reader.IsEmptyElement) return null;
			return Do(context, null, type.GetGenericArguments()[0], null);
		}

		private object? ReadStartElement(ContextInternal context, Type defaultType, object? value)
		{
			int? id = null;
			if (context.Reader.GetAttribute("id") != null)
			{
				// int.Parse throws on an id that is not a number.
				id = int.Parse(context.Reader.GetAttribute("id"));
				if (context.Processed.TryGetValue(id.Value, out object? res))
				{
					// The object already exists, so the reader moves past this element's content
					// until the depth drops back to the element's own depth.
					int depth = context.Reader.Depth;
					do
					{
						context.Reader.Read();
					}
					while (context.Reader.Depth > depth);
					// For an element with content the loop stops on its end tag, which is consumed
					// here; for an empty element it stops on the next sibling or on the parent's
					// end tag, and those are left unread.
					if (context.Reader.Depth == depth && context.Reader.NodeType == XmlNodeType.EndElement)
					{
						context.Reader.ReadEndElement();
					}
					return res;
				}
			}
			Type? objectType = GetObjectType(context, defaultType);
			// An empty element yields null even when a type is known; its id is not recorded.
			if (context.Reader.IsEmptyElement)
			{
				context.Reader.Read();
				return null;
			}
			// Only a type resolved to null through ShortNameTypes or the TypeNameNotResolved
			// handler gets here; the whole element is read past and null returned.
			if (objectType == null)
			{
				int depth = context.Reader.Depth;
				context.Reader.ReadStartElement();
				while (context.Reader.Depth > depth)
				{
					context.Reader.Read();
				}
				context.Reader.ReadEndElement();
				return null;
			}
			context.Reader.ReadStartElement();
			// The existing value is passed on so a nested object can be filled in place.
			object? res1 = Do(context, id, objectType, value);
			context.Reader.ReadEndElement();
			return res1;
		}

		protected virtual void OnTypeNameNotResolved(ParameterNeedValueEventArgs<string, Type?> e)
		{
			TypeNameNotResolved?.Invoke(this, e);
		}

		/// <summary>
		/// Without a "Type" attribute, IList&lt;T&gt; becomes List&lt;T&gt; and
		/// IDictionary&lt;K,V&gt; becomes Dictionary&lt;K,V&gt;, so interface-typed members get a
		/// concrete type.
		/// </summary>
		private Type? GetObjectType(ContextInternal context, Type defaultType)
		{
			string? typeName;
			if (!string.IsNullOrEmpty(typeName = context.Reader.GetAttribute("Type")))
			{
				// A short-name hit returns at once and skips the assignability check below.
				if (ShortNameTypes.TryGetValue(typeName, out Type? result)) return result;
				typeName = _rgxAssemblyNames.Replace(typeName, m =>
				{
					string name = m.Groups["Name"].Value;
					if (!name.Equals("mscorlib"))
					{
						Assembly? actual = _assembliesDict.GetByKeyOrDefault(name);
						if (actual != null) return ", " + actual.FullName;
					}
					return m.Value;
				});
				result = TypesCache.GetByKeyOrAdd(typeName, () => Type.GetType(typeName));
				if (result == null)
				{
					ParameterNeedValueEventArgs<string, Type?> args = new(typeName);
					OnTypeNameNotResolved(args);
					// The handler may supply any type, null included, and that type is not checked
					// against defaultType.
					if (args.Handled) return args.Value;
					throw new XmlDeserializeException("Type '" + typeName + "' not resolved.");
				}
				// For example, an attribute naming a string where a Stream is declared throws
				// here.
				if (defaultType != null && !defaultType.IsAssignableFrom(result)) throw new XmlDeserializeException("Type '" + typeName + "' is not a " + defaultType.Name + ".");
				return result;
			}
			if (typeof(IList<>).IsGenericDefinitionOf(defaultType)) return typeof(List<>).MakeGenericType(defaultType.GetGenericArguments());
			if (typeof(IDictionary<,>).IsGenericDefinitionOf(defaultType)) return typeof(Dictionary<,>).MakeGenericType(defaultType.GetGenericArguments());
			return defaultType;
		}

		/// <summary>
		/// Reference types use the first parameterless constructor, public or not; without one, the
		/// object is created uninitialized, so no constructor or field initializer runs.
		/// </summary>
		private object? CreateInstance(Type type)
		{
			if (type.IsValueType)
			{
#pragma warning disable
				return NewObjectHelper.Create(type);
			}
			ConstructorInfo[] constrs = type.GetConstructorsCached(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			foreach (ConstructorInfo constr in constrs)
			{
				ParameterInfo[] parameters = constr.GetParameters();
				if (parameters.Length == 0)
				{
					return constr.Invoke(new object[0]);
				}
			}
			return FormatterServices.GetUninitializedObject(type);
#pragma warning restore
		}

		private object? DoCollection(ContextInternal context, int? id, Type type, IEnumerable? res)
		{
			Type elementType = typeof(object);
			if (type.IsGenericType)
			{
				elementType = type.GetGenericArguments()[0];
			}
			else if (type.IsArray)
			{
				elementType = type.GetElementType()!;
			}
#pragma warning disable
			IList list;
			// Arrays and collections that are not IList gather their items in a temporary List<T>;
			// their id is recorded only after every item is read (arrays) or not at all (other
			// types).
			if (type.IsArray || !typeof(IList).IsAssignableFrom(type))
			{
				list = (IList)CreateInstance(typeof(List<>).MakeGenericType(elementType))!;
			}
			else
			{
				// An existing list is cleared and refilled, so a property keeps its own list
				// instance.
				if (res != null)
				{
					list = (IList)res;
					list.Clear();
				}
				else
				{
					list = (IList)CreateInstance(type)!;
				}
				if (id != null) context.Processed[id.Value] = list;
			}
			// The list and then each item index go on the stack so special deserializers can see
			// where they are.
			context.Stack.Add(list);
			int index = 0;
			// Items are child elements named "Item"; reading stops at the first child with another
			// name.
			while (context.Reader.IsStartElement("Item"))
			{
				context.Stack.Add(index);
				list.Add(ReadStartElement(context, elementType, null));
				context.Stack.RemoveAt(context.Stack.Count - 1);
				index++;
			}
			context.Stack.RemoveAt(context.Stack.Count - 1);
			if (type.IsArray)
			{
				// List<T>.ToArray gives a T[]; three Item elements read for int[] give an int[3].
				object? result = list.GetType().GetMethod("ToArray").Invoke(list, null);
				if (id != null) context.Processed[id.Value] = result;
				return result;
			}
			if (!typeof(IList).IsAssignableFrom(type))
			{
				// Collections such as HashSet<T> are filled through their public Clear and Add
				// methods, found by name.
				if (res == null) res = (IEnumerable)CreateInstance(type)!;
				MethodInfo mClear = res.GetType().GetMethod("Clear")!;
				mClear.Invoke(res, null);
				MethodInfo mAdd = res.GetType().GetMethod("Add")!;
				foreach (object item in list)
				{
					mAdd.Invoke(res, new[] { item });
				}
				return res;
			}
			return list;
#pragma warning restore
		}

		/// <summary>
		/// Cleared first; each "KVP" child holds a "Key" and then a "Value" element, and any other
		/// child element is read as one of the dictionary object's own public properties or fields.
		/// </summary>
		private void DoDictionary(ContextInternal context, IDictionary dict)
		{
			dict.Clear();
			DoObject_Init(dict, out Dictionary<string, MemberInfo> members);
			Type[] kvTypes = GetDictionaryTypes(dict.GetType());
			context.Stack.Add(dict);
			int index = 0;
			while (context.Reader.IsStartElement())
			{
				if (context.Reader.Name == "KVP")
				{
					context.Stack.Add(index);
					context.Reader.ReadStartElement();
					if (!context.Reader.IsStartElement("Key")) throw new XmlException();
					object? key = ReadStartElement(context, kvTypes[0], null);
					if (!context.Reader.IsStartElement("Value")) throw new XmlException();
					object? value = ReadStartElement(context, kvTypes[1], null);
					context.Reader.ReadEndElement();
					// An empty <Key/> reads as null; for a generic dictionary with string keys it
					// becomes the empty string, while other null keys go to the indexer as they
					// are.
					if (key == null && dict.GetType().IsGenericType && dict.GetType().GetGenericArguments()[0] == typeof(string))
					{
						key = "";
					}
					dict[key!] = value;
					context.Stack.RemoveAt(context.Stack.Count - 1);
					index++;
				}
				else
				{
					DoObject_One(context, dict, members);
				}
			}
			context.Stack.RemoveAt(context.Stack.Count - 1);
		}

		private static Type[] GetDictionaryTypes(Type type)
		{
			Type? iface = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
			// A dictionary without IDictionary<,> reads its keys and values as object.
			return iface != null ? iface.GetGenericArguments() : new[] { typeof(object), typeof(object) };
		}

		/// <summary>
		/// Reads child elements as members until the parent's end tag is reached.
		/// </summary>
		private object DoObject(ContextInternal context, object res)
		{
			DoObject_Init(res, out Dictionary<string, MemberInfo> members);
			context.Stack.Add(res);
			while (context.Reader.IsStartElement())
			{
				res = DoObject_One(context, res, members);
			}
			context.Stack.RemoveAt(context.Stack.Count - 1);
			return res;
		}

		private void DoObject_Init(object res, out Dictionary<string, MemberInfo> members)
		{
			members = new Dictionary<string, MemberInfo>();
			foreach (PropertyInfo prop in res.GetType().GetPropertiesCached(BindingFlags.Public | BindingFlags.Instance))
			{
				// When two public properties share a name, the one with the more derived type is
				// kept whatever the enumeration order: an object-typed base Value and a
				// string-typed derived Value keep the string one.
				if (!members.TryGetValue(prop.Name, out MemberInfo? m) || ((PropertyInfo)m).PropertyType.IsAssignableFrom(prop.PropertyType))
				{
					members[prop.Name] = prop;
				}
			}
			foreach (FieldInfo prop in res.GetType().GetFieldsCached(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!members.TryGetValue(prop.Name, out MemberInfo? m) || ((FieldInfo)m).FieldType.IsAssignableFrom(prop.FieldType))
				{
					members[prop.Name] = prop;
				}
			}
		}

		/// <summary>
		/// An element matching no member throws unless IgnoreMissingProperties is set; skipped
		/// elements are read past with Skip.
		/// </summary>
		private object? DoObject_One(ContextInternal context, object? res, Dictionary<string, MemberInfo> props)
		{
			bool skip = false;
			if (!props.TryGetValue(context.Reader.Name, out MemberInfo? prop))
			{
				if (IgnoreMissingProperties)
				{
					skip = true;
				}
				else
				{
					throw new XmlException("Property not found for element '" + context.Reader.Name + "'.");
				}
			}
			if (!skip && prop!.GetCustomAttribute<ObsoleteAttribute>() != null && IgnoreObsoleteProperties) skip = true;
			if (!skip && prop!.GetCustomAttribute<XmlIgnoreAttribute>() != null) skip = true;
			if (!skip && prop!.DeclaringType == typeof(NetworkCredential) && prop.Name == "SecurePassword") skip = true;
			if (skip)
			{
				context.Reader.Skip();
				return res;
			}
			return DoObject_One_Do(context, res, prop!);
		}

		/// <summary>
		/// The current member value is read first, unless XmlPreventGetOnDeserialize is present, so
		/// nested objects and lists fill the existing instance.
		/// </summary>
		private object? DoObject_One_Do(ContextInternal context, object? res, MemberInfo member)
		{
			context.Stack.Add(member);
			PropertyInfo? prop = member as PropertyInfo;
			FieldInfo? field = prop == null ? member as FieldInfo : null;
			object? value = null;
			if (prop != null)
			{
				if (prop.GetCustomAttributesCached(typeof(XmlPreventGetOnDeserializeAttribute), true).Length == 0)
					value = prop.GetValue(res, null);
			}
			else
			{
				if (field!.GetCustomAttributesCached(typeof(XmlPreventGetOnDeserializeAttribute), true).Length == 0)
					value = field.GetValue(res);
			}
			object? res2 = ReadStartElement(context, prop != null ? prop.PropertyType : field!.FieldType, value);
			// For a read-only property the value goes to a non-public field whose name ends with
			// the property name, ignoring case, and is at most two characters longer, such as
			// _name or m_Name for Name; with no such field the value is dropped.
			if (prop != null && !prop.CanWrite)
			{
				FieldInfo[] fields = res!.GetType().GetFieldsCached(BindingFlags.Instance | BindingFlags.NonPublic);
				FieldInfo? fieldInfo = fields.FirstOrDefault(f => f.Name.EndsWith(member.Name, StringComparison.InvariantCultureIgnoreCase) && f.Name.Length >= member.Name.Length && f.Name.Length <= member.Name.Length + 2);
				if (fieldInfo != null)
				{
					fieldInfo.SetValue(res, res2);
				}
			}
			else if (!ReferenceEquals(value, res2) || (prop != null ? prop.PropertyType : field!.FieldType).IsValueType)
			{
				// Written only when reading produced a different instance or the member is a value
				// type, so a reference filled in place is not reassigned.
				if (prop != null) prop.SetValue(res, res2, null);
				else field!.SetValue(res, res2);
			}
			context.Stack.RemoveAt(context.Stack.Count - 1);
			return res;
		}

		public event EventHandler<ParameterNeedValueEventArgs<string, Type?>>? TypeNameNotResolved;

		public bool IgnoreMissingProperties { get; set; }
		public bool IgnoreObsoleteProperties { get; set; }
		public IList<IXmlSpecialDeserializer> Deserializers { get; set; }
		public IDictionary<string, Type?> ShortNameTypes { get; set; }

		public XmlDeserializer()
		{
			Deserializers = new List<IXmlSpecialDeserializer>();
			ShortNameTypes = new Dictionary<string, Type?>();
			Deserializers.Add(new PrimitiveSerializer());
			Deserializers.Add(new StringSerializer());
			Deserializers.Add(new EnumSerializer());
			Deserializers.Add(new GuidSerializer());
			Deserializers.Add(new DateSerializer());
			Deserializers.Add(new TimeSpanSerializer());
			Deserializers.Add(new UriSerializer());
			Deserializers.Add(new DirectoryInfoSerializer());
			Deserializers.Add(new IPAddressSerializer());
			Deserializers.Add(new KeyValuePairSerializer());
			Deserializers.Add(new ByteArraySerializer());
			Deserializers.Add(new StreamSerializer());
			Deserializers.Add(new FileInfoSerializer());
			// Snapshot of assemblies loaded at construction; for each simple name only the highest
			// version is kept.
			_assembliesDict = AppDomain.CurrentDomain.GetAssemblies()
				.GroupBy(a => a.GetName().Name!)
				.Select(g => g.OrderByDescending(a => a.GetName().Version)).Select(g => g.First())
				.ToDictionary(a => a.GetName().Name!, a => a);
		}

		/// <summary>
		///   Десериализует объект из потока.
		/// </summary>
		/// <param name="reader">Поток для десериализации.</param>
		/// <param name="type">Тип объекта. Можно null.</param>
		/// <returns>Десериализованный объект.</returns>
		public object? Deserialize(XmlReader reader, Type type)
		{
			ContextInternal context = new(_state, _followUpList)
			{
				Reader = reader
			};
			// The callbacks close over this context, so special deserializers re-enter with the
			// same reader, stack and id map.
			context.ReadStartElement = (t, v) => ReadStartElement(context, t, v);
			context.DeserializeValue = (t, v) => Do(context, null, t, v);
			// Moves to the root element, skipping at most one XML declaration and then one
			// whitespace node.
			if (context.Reader.ReadState == ReadState.Initial)
			{
				context.Reader.Read();
			}
			if (context.Reader.NodeType == XmlNodeType.XmlDeclaration)
			{
				context.Reader.Read();
			}
			if (context.Reader.NodeType == XmlNodeType.Whitespace)
			{
				context.Reader.Read();
			}
			object? res = ReadStartElement(context, type, null);
			return res;
		}
	}
}
