using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

/// <summary>
/// Extension methods for <see cref="Type"/>: cached member lists, generic and nullable tests, names, and subclass searches.
/// </summary>
public static class _Type_Extensions
{
	private const BindingFlags PublicInstance = BindingFlags.Public | BindingFlags.Instance;

	/// <summary>
	/// Keyed by type and flags together, since each flags value gives a different member list.
	/// Callers share the stored arrays, so changing one changes later results.
	/// </summary>
	private static readonly ConcurrentDictionary<(Type, BindingFlags), PropertyInfo[]> _properties = new();
	private static readonly ConcurrentDictionary<(Type, BindingFlags), FieldInfo[]> _fields = new();
	private static readonly ConcurrentDictionary<(Type, BindingFlags), MethodInfo[]> _methods = new();
	private static readonly ConcurrentDictionary<(Type, BindingFlags), ConstructorInfo[]> _constructors = new();
	/// <summary>
	/// Keyed by type alone: this cache always holds public instance properties.
	/// </summary>
	private static readonly ConcurrentDictionary<Type, PropertyInfo[]> _propertiesUpHierarchy = new();

	public static PropertyInfo[] GetPropertiesCached(this Type This, BindingFlags bindingFlags = PublicInstance)
		=> _properties.GetOrAdd((This, bindingFlags), x => x.Item1.GetProperties(x.Item2));

	public static FieldInfo[] GetFieldsCached(this Type This, BindingFlags bindingFlags = PublicInstance)
		=> _fields.GetOrAdd((This, bindingFlags), x => x.Item1.GetFields(x.Item2));

	public static MethodInfo[] GetMethodsCached(this Type This, BindingFlags bindingFlags = PublicInstance)
		=> _methods.GetOrAdd((This, bindingFlags), x => x.Item1.GetMethods(x.Item2));

	public static ConstructorInfo[] GetConstructorsCached(this Type This, BindingFlags bindingFlags = PublicInstance)
		=> _constructors.GetOrAdd((This, bindingFlags), x => x.Item1.GetConstructors(x.Item2));

	/// <summary> The public instance properties of the type and, for an interface, of all the interfaces it extends. </summary>
	public static PropertyInfo[] GetPropertiesUpHierarchyCached(this Type This)
		=> _propertiesUpHierarchy.GetOrAdd(This, t => t.IsInterface
			? new[] { t }.Concat(t.GetInterfaces()).SelectMany(i => i.GetProperties(PublicInstance)).ToArray()
			: t.GetProperties(PublicInstance));

	/// <summary> The public instance methods of the type and, for an interface, of all the interfaces it extends. </summary>
	public static IEnumerable<MethodInfo> GetMethodsUpHierarchy(this Type This)
		=> This.IsInterface ? new[] { This }.Concat(This.GetInterfaces()).SelectMany(i => i.GetMethods(PublicInstance)) : This.GetMethods(PublicInstance);

	/// <summary> Whether <paramref name="type"/> is a type constructed from this generic type definition. </summary>
	public static bool IsGenericDefinitionOf(this Type This, Type type)
		=> type != null && type.IsGenericType && type.GetGenericTypeDefinition() == This;

	/// <summary> Whether the type implements or extends <paramref name="type"/>, which may be a generic type definition. </summary>
	public static bool IsImplementationOf(this Type This, Type type)
		=> type.IsAssignableFrom(This) || type.IsGenericTypeDefinition && new[] { This }.Concat(This.GetInterfaces()).Any(i => type.IsGenericDefinitionOf(i));

	/// <summary>
	/// Inherited attributes count. With several, only the first is returned; with none, null.
	/// </summary>
	public static T GetAttribute<T>(this Type This) where T : Attribute => (T)This.GetCustomAttributes(typeof(T), true).FirstOrDefault();

	/// <summary>
	/// Only a Nullable&lt;X&gt; passes; the open Nullable&lt;&gt; definition also counts as itself.
	/// </summary>
	public static bool IsNullable(this Type This) => typeof(Nullable<>).IsGenericDefinitionOf(This);

	/// <summary>
	/// int? gives int; any other type comes back unchanged.
	/// </summary>
	public static Type GetTypeOrNullableType(this Type This) => This.IsNullable() ? This.GetGenericArguments()[0] : This;

	public static bool MatchesOrIsNullableOfMatch(this Type This, Func<Type, bool> match) => match(This.GetTypeOrNullableType());

	/// <summary> Primitive types, enums, string, decimal and the date, time and id structs. </summary>
	public static bool IsBuiltin(this Type This)
		=> This.IsPrimitive || This.IsEnum || This == typeof(string) || This == typeof(decimal) || This == typeof(DateTime) || This == typeof(DateTimeOffset)
			|| This == typeof(TimeSpan) || This == typeof(Guid) || This == typeof(MisaZo.Types.Date);

	/// <summary>
	/// A value type always counts, since new() works on it. Only public parameterless constructors
	/// count for classes.
	/// </summary>
	public static bool HasDefaultConstructor(this Type This) => This.IsValueType || This.GetConstructor(Type.EmptyTypes) != null;

	/// <summary> The item type of an array or of the IEnumerable&lt;T&gt; the type implements; null if it has none. </summary>
	public static Type GetCollectionItemType(this Type This)
	{
		// Checked first so int[] gives int directly.
		if (This.IsArray)
			return This.GetElementType();
		// The type itself is tried before its interfaces, so IEnumerable<T> itself works. string
		// gives char; a type with only non-generic IEnumerable gives null.
		var enumerable = new[] { This }.Concat(This.GetInterfaces()).FirstOrDefault(i => typeof(IEnumerable<>).IsGenericDefinitionOf(i));
		return enumerable?.GetGenericArguments()[0];
	}

	/// <summary> The generic arguments of the type itself, without those of the types it is nested in. </summary>
	public static Type[] GetGenericArgumentsWithoutNested(this Type This)
	{
		// A type nested in a generic type lists the outer arguments first. For Outer<A>.Inner<B>
		// this gives A, B, and the method returns B.
		var arguments = This.GetGenericArguments();
		var outer = This.IsNested ? This.DeclaringType.GetGenericArguments().Length : 0;
		return arguments.Skip(outer).ToArray();
	}

	/// <summary> The name without the generic arity suffix ("List" for List`1). </summary>
	public static string GetNamePlain(this Type This)
	{
		var i = This.Name.IndexOf('`');
		return i < 0 ? This.Name : This.Name.Substring(0, i);
	}

	/// <summary>
	/// The name with its generic arguments, for example "System.Collections.Generic.List&lt;System.String&gt;".
	/// A null <paramref name="namespaceSeparator"/> leaves the namespace out.
	/// </summary>
	public static string GetNameWithGenerics(this Type This, string namespaceSeparator = ".", string nestedTypeSeparator = ".", string genericStart = "<", string genericSeparator = ", ", string genericEnd = ">")
	{
		var sb = new StringBuilder();
		AppendNameWithGenerics(sb, This, This.GetGenericArguments(), namespaceSeparator, nestedTypeSeparator, genericStart, genericSeparator, genericEnd);
		return sb.ToString();
	}

	/// <summary>
	/// Each nesting level takes its share of arguments from the front of the list, and the rest
	/// belong to the type itself.
	/// </summary>
	private static void AppendNameWithGenerics(StringBuilder sb, Type type, Type[] arguments, string namespaceSeparator, string nestedTypeSeparator, string genericStart, string genericSeparator, string genericEnd)
	{
		// The element is named first, then the suffix. int[,] gives "System.Int32[,]", and rank 1
		// gives "[]".
		if (type.IsArray || type.IsByRef || type.IsPointer)
		{
			var element = type.GetElementType();
			AppendNameWithGenerics(sb, element, element.GetGenericArguments(), namespaceSeparator, nestedTypeSeparator, genericStart, genericSeparator, genericEnd);
			sb.Append(type.IsArray ? "[" + new string(',', type.GetArrayRank() - 1) + "]" : type.IsByRef ? "&" : "*");
			return;
		}

		var outerCount = 0;
		// A generic parameter reports its generic type as DeclaringType, so it is kept off the
		// nested path and the namespace. It prints by its bare name.
		if (type.IsNested && !type.IsGenericParameter)
		{
			outerCount = type.DeclaringType.GetGenericArguments().Length;
			AppendNameWithGenerics(sb, type.DeclaringType, arguments.Take(outerCount).ToArray(), namespaceSeparator, nestedTypeSeparator, genericStart, genericSeparator, genericEnd);
			sb.Append(nestedTypeSeparator);
		}
		else if (namespaceSeparator != null && !string.IsNullOrEmpty(type.Namespace) && !type.IsGenericParameter)
		{
			// Dots inside the namespace take the separator too: with "::", System.Collections
			// gives "System::Collections::".
			sb.Append(type.Namespace.Replace(".", namespaceSeparator));
			sb.Append(namespaceSeparator);
		}

		sb.Append(type.GetNamePlain());

		var own = arguments.Skip(outerCount).ToArray();
		// Only a name with an arity suffix gets its own argument list. Others show arguments only
		// on their outer types.
		if (own.Length > 0 && type.Name.Contains('`'))
		{
			sb.Append(genericStart);
			for (var i = 0; i < own.Length; i++)
			{
				if (i > 0)
					sb.Append(genericSeparator);
				// Each argument carries its own arguments, so nested generics such as
				// List<Dictionary<String, Int32>> print in full.
				AppendNameWithGenerics(sb, own[i], own[i].GetGenericArguments(), namespaceSeparator, nestedTypeSeparator, genericStart, genericSeparator, genericEnd);
			}
			sb.Append(genericEnd);
		}
	}

	/// <summary> The non-abstract classes in the assemblies that implement this interface. </summary>
	public static IEnumerable<Type> GetImplementingClasses(this Type This, params Assembly[] assemblies)
		=> GetTypes(assemblies).Where(t => t.IsClass && !t.IsAbstract && t.IsImplementationOf(This));

	/// <summary> The non-abstract classes in the assemblies that derive from this class. </summary>
	public static IEnumerable<Type> GetNonAbstractSubClasses(this Type This, params Assembly[] assemblies)
		=> GetTypes(assemblies).Where(t => t.IsClass && !t.IsAbstract && (t.IsSubclassOf(This) || This.IsGenericTypeDefinition && IsSubclassOfDefinition(t, This)));

	/// <summary>
	/// Needed because IsSubclassOf does not match a generic definition: for class B : A&lt;int&gt;,
	/// B is not a subclass of A&lt;&gt;. Only base classes are walked, not interfaces.
	/// </summary>
	private static bool IsSubclassOfDefinition(Type type, Type definition)
	{
		for (var t = type.BaseType; t != null; t = t.BaseType)
			if (definition.IsGenericDefinitionOf(t))
				return true;
		return false;
	}

	/// <summary>
	/// Dynamic assemblies are skipped. When some types fail to load, the ones that loaded are still
	/// returned, with null entries dropped.
	/// </summary>
	private static IEnumerable<Type> GetTypes(IEnumerable<Assembly> assemblies)
		=> assemblies.Where(a => !a.IsDynamic).SelectMany(a =>
		{
			try { return a.GetTypes(); }
			catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
		});
}
