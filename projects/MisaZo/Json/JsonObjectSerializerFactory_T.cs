/*
 * Compiles a delegate that writes a value of type T to an IJsonWriter by emitting IL, so type
 * inspection happens once instead of on every call. Create opens an IL method whose argument 0 is
 * the writer and argument 1 the value. Recursive then walks the static type tree: null and
 * Nullable checks come first, then the first custom serializer that accepts the type, then
 * builtins, dictionaries, enumerables and finally plain objects property by property. All type
 * decisions and all events happen while the IL is generated, not when the delegate later runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using MisaZo.Json.Serializers;
using MisaZo.Json.Serializers.Default;
using MisaZo.Json.Serializers.Predefined;
using MisaZo.Json.Serializers.Types;
using MisaZo.Objects;
using MisaZo.Types;

namespace MisaZo.Json
{
	public class JsonObjectSerializerFactory<T>
	{
		public JsonSerializeOptions Options { get; set; } = new JsonSerializeOptions();

		/// <summary>
		/// The list is copied from the global one, so changes here affect only this factory. Order
		/// matters because the first serializer that accepts a type wins.
		/// </summary>
		public IList<IJsonSpecialSerializer2> Serializers { get; set; } = JsonObjectSerializerFactory.SerializersGlobal.ToList();

		/// <summary>
		/// The delegate is compiled on first access and reused for every later call for this T.
		/// Unlike a factory with default options, it skips class-typed properties whose value is
		/// null.
		/// </summary>
		private static readonly Lazy< SerializeObjectDelegate<T> > _default = new Lazy< SerializeObjectDelegate<T> >(
			() => new JsonObjectSerializerFactory<T>{
					Options = new JsonSerializeOptions{IgnoreNullProperties = true}
				}.Create()
			);

		public static SerializeObjectDelegate<T> Default => _default.Value;

		public event EventHandler<JsonPropertyNameNeededEventArgs> PropertyNameNeeded;

		/// <summary>
		/// These events, like PropertyNameNeeded, fire while the IL is being generated, once per
		/// object or array node of the type tree. They do not fire each time the compiled delegate
		/// runs.
		/// </summary>
		public event EventHandler ObjectSerializeNeeded;
		public event EventHandler ObjectSerializeComplete;

		public event EventHandler ArraySerializeNeeded;
		public event EventHandler ArraySerializeComplete;

		public SerializeObjectDelegate<T> Create()
		{
			var ilMethod = new ILMethodVoid<IJsonWriter,T>();

			var recurseCheck = new HashSet<Type>();

			// A fresh set per Create, shared by the whole walk, holds the object types whose
			// bodies are currently being emitted.
			Recursive(ilMethod,recurseCheck,ilMethod.GetArgument1().Typeless);

			ilMethod.Return();
			return ilMethod.CreateDelegate<SerializeObjectDelegate<T>>();
		}

		/// <summary>
		/// Puts a null check around every value whose static type allows null, so the code below
		/// only handles a present value. For Nullable&lt;T&gt; it tests HasValue and unwraps Value,
		/// so an int? holding 5 is written exactly like an int 5.
		/// </summary>
		internal void Recursive(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value)
		{
			// Null
			if(value.Type.IsValueType==false)
			{
				ilMethod.Typeless.If(value,false,
					() => Recursive_Do(ilMethod,processedTypes,value),
					() => ilMethod.CallInstanceVoid<IJsonWriter>( ilMethod.GetArgument0(), _ => _.Null() )
					);
			}
			// Nullable
			else if(value.Type.IsNullable())
			{
				ilMethod.Typeless.If( ilMethod.Typeless.GetProperty(value,value.Type.GetPropertiesCached().First(p=>p.Name=="HasValue")),false,
					() => Recursive_Do(ilMethod,processedTypes,ilMethod.Typeless.GetProperty(value,value.Type.GetPropertiesCached().First(p=>p.Name=="Value"))),
					() => ilMethod.CallInstanceVoid<IJsonWriter>( ilMethod.GetArgument0(), _ => _.Null() )
					);
			}
			// Not Null
			else
			{
				Recursive_Do(ilMethod,processedTypes,value);
			}
		}

		/// <summary>
		/// Custom serializers are tried first and receive Recursive as a callback for their
		/// members. The fallback order matters: string is IEnumerable, and every IDictionary is
		/// IEnumerable too. So builtins are checked before dictionaries, and dictionaries before
		/// the general enumerable case. Anything else is treated as an object with properties.
		/// </summary>
		private void Recursive_Do(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value)
		{
			foreach(var serializer in Serializers)
			{
				if(serializer.IsSerializable(value.Type))
				{
					serializer.Serialize(ilMethod,processedTypes,value,Recursive);
					return;
				}
			}

			if( value.Type.MatchesOrIsNullableOfMatch( t => t.IsBuiltin() ) )
			{
				Builtin(ilMethod,value);
			}
			else if( typeof(IDictionary).IsAssignableFrom(value.Type) )
			{
				Dictionary(ilMethod,processedTypes,value);
			}
			else if( typeof(IEnumerable).IsAssignableFrom(value.Type) )
			{
				Array(ilMethod,processedTypes,value);
			}
			else
			{
				Object(ilMethod,processedTypes,value);
			}
		}

		/// <summary>
		/// Emits one writer.Value call chosen by exact type. The lambda names the overload and the
		/// real arguments follow it. int and byte are widened to long, and enums are boxed as Enum,
		/// so they reuse those overloads. A builtin type not listed here throws
		/// NotImplementedException during Create, not during serialization.
		/// </summary>
		private void Builtin(ILMethodTypedSyncBase<IJsonWriter> ilMethod, IILValue value)
		{
			var type = value.Type;

			if(type==typeof(bool))				{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(false), value.ToTyped<bool>() ); }
			else if(type==typeof(DateTime))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(new DateTime()), value.ToTyped<DateTime>() ); }
			else if(type==typeof(Date))			{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(new Date()), value.ToTyped<Date>() ); }
			else if(type==typeof(TimeSpan))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(new TimeSpan()), value.ToTyped<TimeSpan>() ); }
			else if(type==typeof(decimal))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0m), value.ToTyped<decimal>() ); }
			else if(type==typeof(double))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0D), value.ToTyped<double>() ); }
			else if(type==typeof(long))			{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0L), value.ToTyped<long>() ); }
			else if(type==typeof(float))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0F), value.ToTyped<float>() ); }
			else if(type==typeof(string))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value("",false,null), value.ToTyped<string>(),ilMethod.PrimitiveBool(false),ilMethod.PrimitiveNullStruct<JsonStringQuoteType>() ); }
			else if(type==typeof(char))			{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(' ',null), value.ToTyped<char>(),ilMethod.PrimitiveNullStruct<JsonStringQuoteType>() ); }
			else if(type==typeof(ulong))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0UL), value.ToTyped<ulong>() ); }
			else if(type==typeof(Guid))			{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(new Guid()), value.ToTyped<Guid>() ); }
			else if(type==typeof(int))			{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0L), ilMethod.ConvertToLong(value.ToTyped<int>()) ); }
			else if(type==typeof(byte))			{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value(0L), ilMethod.ConvertToLong(value.ToTyped<byte>()) ); }
			else if(type==typeof(object))		{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value((object?)null), value.ToTyped<object>() ); }
			else if(type.IsEnum)				{ ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Value((Enum)StringSplitOptions.None), ilMethod.Typeless.Box(value,typeof(Enum)).ToTyped<Enum>() ); }
			else { throw new NotImplementedException($"Type {type.GetNameWithGenerics()} cannot be serialized"); }
		}

		/// <summary>
		/// Writes a dictionary as a JSON object. Each entry's Key is boxed if it is a value type
		/// and turned into the property name with ToString. Its Value goes through Recursive, so an
		/// int-keyed entry 5 with a null string value is written as "5": null.
		/// </summary>
		private void Dictionary(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value)
		{
			ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.StartObject() );

			ilMethod.Typeless.ForEach(value, item =>
				{
					ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _=>_.PropertyName(""), ilMethod.CallInstanceReturn<object,string>(ilMethod.Typeless.BoxIfValueTyped(ilMethod.Typeless.GetProperty(item,item.Type.GetPropertiesCached().First(p=>p.Name=="Key"))).ToTyped<object>(),_ => _.ToString()));
					Recursive(ilMethod,processedTypes,ilMethod.Typeless.GetProperty(item,item.Type.GetPropertiesCached().First(p=>p.Name=="Value")));
				});

			ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.EndObject() );
		}

		private void Array(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value)
		{
			ArraySerializeNeeded?.Invoke(this,EventArgs.Empty);
			{
				ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.StartArray() );

				ilMethod.Typeless.ForEach(value, item =>
					Recursive(ilMethod,processedTypes,item)
					);

				ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.EndArray() );
			}
			ArraySerializeComplete?.Invoke(this,EventArgs.Empty);
		}

		/// <summary>
		/// Guards against recursion by static type: if the type is already on the current path,
		/// JSON null is written instead of descending. For a class Node with a property Next of
		/// type Node, Next is therefore always emitted as null. The type is removed after its body,
		/// so sibling properties of the same type are still written in full.
		/// </summary>
		private void Object(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value)
		{
			if(processedTypes.Contains(value.Type))
			{
				ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.Null() );
			}
			else
			{
				processedTypes.Add(value.Type);

				ObjectSerializeNeeded?.Invoke(this,EventArgs.Empty);
				{
					ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.StartObject() );

					// A non-null list means the declared type stands for several concrete types. A
					// _Type property has already been written, and a switch on the runtime type's
					// Name, not its namespace, picks which concrete type's properties to write. An
					// unlisted runtime type or an empty list leaves only _Type inside the braces.
					var objAbstractTypes = Object_Abstract(ilMethod,value);

					if(objAbstractTypes!=null)
					{
						if(objAbstractTypes.Count>0)
						{
							var type = ilMethod.CallInstanceReturn<object,Type>(value.ToTyped<object>(),_ => _.GetType() );

							ilMethod.Switch<string>(ilMethod.GetProperty<Type,String>(type,_ => _.Name),
								delegate {},
								objAbstractTypes.Select(t => new ILSwitchCase<string>(t.Name,delegate
										{
											Object_Do(ilMethod,processedTypes,ilMethod.Typeless.Cast(value,t,false),t);
										}))
									.ToArray()
								);
						}
					}
					else
					{
						Object_Do(ilMethod,processedTypes,value,value.Type);
					}

					ilMethod.CallInstanceVoid( ilMethod.GetArgument0(), _ => _.EndObject() );
				}
				ObjectSerializeComplete?.Invoke(this,EventArgs.Empty);

				processedTypes.Remove(value.Type);
			}
		}

		/// <summary>
		/// Returns null for a concrete type with no configured child list. Otherwise it takes the
		/// configured list, or scans every loaded assembly for classes implementing an interface or
		/// non-abstract subclasses of an abstract class. Before returning the list, it emits _Type
		/// from JsonObjectSerializerFactory.GetTypeName of the runtime type.
		/// </summary>
		private List<Type>? Object_Abstract(ILMethodTypedSyncBase<IJsonWriter> ilMethod, IILValue value)
		{
			// Options

			if(Options.ChildTypesByBaseType.TryGetValue(value.Type,out var types) || value.Type.IsAbstract)
			{
				List<Type>? types2 = types ?? ( value.Type.IsInterface ? value.Type.GetImplementingClasses(AppDomain.CurrentDomain.GetAssemblies()).ToList() : value.Type.GetNonAbstractSubClasses(AppDomain.CurrentDomain.GetAssemblies()).ToList() );

				ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _ => _.PropertyName(""), ilMethod.PrimitiveString("_Type"));
				ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _ => _.Value("",false,JsonStringQuoteType.Single), ilMethod.CallStaticReturn<Type,String>(JsonObjectSerializerFactory.GetTypeName,ilMethod.CallInstanceReturn<object,Type>(value.ToTyped<object>(),_=>_.GetType())), ilMethod.PrimitiveBool(false), ilMethod.PrimitiveNullStruct<JsonStringQuoteType>() );

				return types2;
			}

			return null;
		}

		/// <summary>
		/// Writes the properties of type, inherited ones included, reading them from value, which
		/// the caller has already cast to type. An entry in SerializedPropertyNames for this exact
		/// type acts as a whitelist of CLR names. A property the name hook rejects is left out.
		/// </summary>
		private void Object_Do(ILMethodTypedSyncBase<IJsonWriter> ilMethod, HashSet<Type> processedTypes, IILValue value, Type type)
		{
			var properties = type.GetPropertiesUpHierarchyCached();

			var propertiesSerializing = Options.SerializedPropertyNames?.GetByKeyOrDefault(type);

			foreach(var propInfo in properties)
			{
				// Ignore

				if(Options.IgnoreDelegateProperties && typeof(Delegate).IsAssignableFrom(propInfo.PropertyType))
				{
					continue;
				}

				// Ignore

				if(Options.IgnoreMemberInfoProperties && typeof(MemberInfo).IsAssignableFrom(propInfo.PropertyType))
				{
					continue;
				}

				// Serialized name

				if(propertiesSerializing!=null)
				{
					if(propertiesSerializing.Contains(propInfo.Name)==false)
					{
						continue;
					}
				}

				// Name

				if( Object_Property_Name(ilMethod,type,propInfo,out var jsonPropertyName) == false )
				{
					continue;
				}

				// Ignore

				if(Options.IgnoreNullProperties && propInfo.PropertyType.IsClass)
				{
					// Only class-typed properties get this runtime null test, which skips the name
					// and the value together. Nullable structs are always written, as JSON null
					// when empty.
					ilMethod.Typeless.If( ilMethod.Typeless.IsNotNull( ilMethod.Typeless.GetProperty(value,propInfo) ), false,
							delegate
							{
								ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _=>_.PropertyName(""),ilMethod.PrimitiveString(jsonPropertyName));
								Recursive(ilMethod,processedTypes,ilMethod.Typeless.GetProperty(value,propInfo));
							});

					continue;
				}

				{
					ilMethod.CallInstanceVoid(ilMethod.GetArgument0(), _=>_.PropertyName(""), ilMethod.PrimitiveString(jsonPropertyName));
					Recursive(ilMethod,processedTypes,ilMethod.Typeless.GetProperty(value,propInfo));
				}
			}
		}

		/// <summary>
		/// Virtual so a subclass can choose names differently; returning false drops the property.
		/// If no PropertyNameNeeded handler sets Handled, the CLR name is used unchanged; a handler
		/// that sets Handled with a null Value drops the property.
		/// </summary>
		protected virtual bool Object_Property_Name(ILMethodTypedSyncBase<IJsonWriter> ilMethod, Type type, PropertyInfo propInfo, [MaybeNullWhen(false)] out string jsonPropertyName)
		{
			var propName = propInfo.Name;

			var args = new JsonPropertyNameNeededEventArgs(type,propName);
			PropertyNameNeeded?.Invoke(this,args);
			if(args.Handled)
				jsonPropertyName = args.Value;
			else
				jsonPropertyName = propName;

			if(jsonPropertyName==null)
				return false;

			return true;
		}
	}
}
