/*
 * Evaluates dotted member paths by resolving each segment against the runtime type of the current
 * value. One cache keeps a getter per start type and path, and a second keeps a member getter per
 * type and name. This lets the same path work when the types along the way differ.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace MisaZo.PropertiesAccessors
{
	/// <summary> Creates and caches getters of dotted property paths ("Connection.Server") by the type they start from. </summary>
	public class PropertyPathAccessorManager
	{
		private readonly ConcurrentDictionary<(Type, string), Func<object, object>> _getters = new ConcurrentDictionary<(Type, string), Func<object, object>>();
		private readonly ConcurrentDictionary<(Type, string), Func<object, object>> _memberGetters = new ConcurrentDictionary<(Type, string), Func<object, object>>();

		/// <summary>
		/// The type is only part of the cache key; the built getter ignores it and resolves members
		/// from runtime types.
		/// </summary>
		public Func<object, object> GetGetter(Type type, string propertyPath) => _getters.GetOrAdd((type, propertyPath), x => CreateGetter(x.Item2));

		private Func<object, object> CreateGetter(string propertyPath)
		{
			var parts = propertyPath.Split('.');
			return o =>
			{
				foreach (var part in parts)
				{
					// A null anywhere along the path yields null instead of throwing.
					if (o == null)
						return null;
					o = _memberGetters.GetOrAdd((o.GetType(), part.Trim()), x => CreateMemberGetter(x.Item1, x.Item2))(o);
				}
				return o;
			};
		}

		private static Func<object, object> CreateMemberGetter(Type type, string name)
		{
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
			var property = type.GetProperty(name, flags);
			if (property != null && property.GetIndexParameters().Length == 0)
				return property.GetValue;
			var field = type.GetField(name, flags);
			if (field != null)
				return field.GetValue;
			throw new MissingMemberException(type.FullName, name);
		}
	}
}
