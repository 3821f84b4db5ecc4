/*
 * Writes an object graph as XML by reflection, under a single "Root" element. Serialize builds a
 * fresh context per call. Each element passes through WriteStartElementAttributes, which either
 * lets a special serializer take over, writes an id-only back-reference for an object already
 * seen, or calls Do, which writes the dictionary, collection or member content. Processed maps
 * each reference object to its id by reference identity. Context.Stack records the path of
 * containers, indices and members, pushed and popped in pairs so IsOnStack can spot cycles.
 */
using MisaZo.Comparers;
using MisaZo.Enums;
using MisaZo.Types;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace MisaZo.Xml
{
	public class XmlSerializer : XmlBase
	{
		/// <summary>
		/// The declared type is what the runtime type is compared against when deciding whether to
		/// write a Type attribute.
		/// </summary>
		private void WriteStartElement( ContextInternal context, string name, Type baseType, object? value )
		{
			context.Writer.WriteStartElement( name );

			WriteStartElementAttributes( context, baseType, value );

			context.Writer.WriteEndElement();
		}

		/// <summary>
		/// Early serializers run before any id bookkeeping, and the first one that returns true
		/// takes over the element.
		/// </summary>
		private void WriteStartElementAttributes( ContextInternal context, Type baseType, object? value )
		{
			foreach( IXmlSpecialSerializer serializer in Options.EarlySerializers )
				if( serializer.Serialize( context, value ) )
					return;

			if( value != null && IsIdentifiable( value ) )
			{
				if( context.Processed.TryGetValue( value, out int id ) )
				{
					if( Options.RepeatObject )
					{


						// An object still being written higher up the stack would recurse without
						// end if repeated, so it gets the id-only form instead.
						if( Options.PreventCircularDependencies && context.IsOnStack( value ) )
						{
							Do( context, value, id, true, false );
						}
						else
						{
							EnsureTypeAttribute( context.Writer, baseType, value );
							Do( context, value, id, false, false );

						}
					}
					else
					{
						// With RepeatObject off, every later occurrence is written as an id
						// attribute with no content.
						Do( context, value, id, true, false );
					}

				}
				else
				{
					// The id is the current entry count, so in a fresh context the first object
					// gets 0 and the next gets 1.
					id = context.Processed.Count;
					context.Processed.Add( value, id );
					EnsureTypeAttribute( context.Writer, baseType, value );
					// Passing justAddedToProcessed lets Do undo this registration if a special
					// serializer handles the value.
					Do( context, value, id, false, true );
				}
			}
			else
			{
				// Null and non-identifiable values never get ids and are written in full at every
				// occurrence.
				EnsureTypeAttribute( context.Writer, baseType, value );
				Do( context, value, null, false, false );
			}
		}

		#region Main

		private void Do( ContextInternal context, object? value, int? id, bool specialOnly, bool justAddedToProcessed )
		{
			// Add the id if it's known
			// Do special notations
			// Do IDictionary
			// Do IList
			// if the type is default then just output the string version of the value
			// else will need to output recursively
			if( value != null )
			{
				// When a special serializer handles a value registered just now, the entry is
				// removed, so later references to it are written again rather than pointing at an
				// id.
				foreach( IXmlSpecialSerializer serializer in Options.Serializers )
				{
					if( serializer.Serialize( context, value ) )
					{
						if( id.HasValue && context.Processed.ContainsKey( value ) && context.Processed[ value ] == id.Value && justAddedToProcessed )
							context.Processed.Remove( value );
						return;
					}
				}

				if( context.ObjectIds && id != null )
				{
					context.Writer.WriteAttributeString( "id", id.ToString() );
				}

				// specialOnly stops after the id attribute, which is the back-reference form.
				if( !specialOnly )
				{
					// Dictionaries are checked first because they are also enumerable. A non-list
					// enumerable counts as a collection only if it implements ICollection<T>.
					// Everything else is written member by member.
					if( value is IDictionary )
					{
						DoDictionary( context, ( (IDictionary)value ) );
					}
					else if( value is IList || value is IEnumerable && value.GetType().GetInterfaces().Any( i => typeof( ICollection<> ).IsGenericDefinitionOf( i ) ) )
					{
						DoEnumerable( context, ( (IEnumerable)value ) );
					}
					else
					{
						DoObject( context, value, null );
					}
				}
			}

		}
		#endregion

		#region Type

		private void EnsureTypeAttribute( XmlWriter writer, Type type, object? value )
		{
			if( value == null )
			{
				// Nothing needed
			}
			else
			{
				// With matching types the attribute is left out unless AlwaysOutputType is set,
				// because the reader can take the type from the declaration.
				if( Equals( type, value.GetType() ) && !Options.AlwaysOutputType )
				{
					return;
				}

				// An IList<T> holding a List<> or an IDictionary<,> holding a Dictionary<,> also
				// goes without a Type attribute, unless OutputCommonConcreteTypes is set.
				if( ( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( IList<> ) && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof( List<> ) )
					 || (
					 type.IsGenericType && type.GetGenericTypeDefinition() == typeof( IDictionary<,> ) && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof( Dictionary<,> )
					 ) )
				{
					if( !Options.OutputCommonConcreteTypes )
						return;
				}

				type = value.GetType();
				var buff = new System.Text.StringBuilder();
				EnsureTypeAttribute_TypeName( buff, type );
				writer.WriteAttributeString( "Type", buff.ToString() );
			}
		}

		/// <summary>
		/// With no shortcut, List&lt;int&gt; becomes
		/// "System.Collections.Generic.List`1[[System.Int32, A]], A", where A is the assembly's
		/// simple name. Each generic argument is named recursively inside its own brackets.
		/// </summary>
		private void EnsureTypeAttribute_TypeName( System.Text.StringBuilder sb, Type type )
		{
			// A generic type whose name contains "<" and that enumerates its first generic
			// argument is named as an array of that argument instead.
			if( type.Name.Contains( "<" ) && type.IsGenericType && typeof( IEnumerable<> ).MakeGenericType( new Type[] { type.GetGenericArguments()[ 0 ] } ).IsAssignableFrom( type ) )
			{
				type = type.GetGenericArguments()[ 0 ].MakeArrayType();
			}

			if( Options.TypeNameShorts.TryGetValue( type, out var shortCut ) )
			{
				sb.Append( shortCut );
				return;
			}

			if( !string.IsNullOrEmpty( type.Namespace ) )
			{
				sb.Append( type.Namespace );
				sb.Append( "." );
			}

			// Each outer type is inserted at the same position b, so the outermost one ends up
			// first, as in "Ns.Outer+Middle+Inner".
			var b = sb.Length;
			var dt = type;
			while( true )
			{
				dt = dt.DeclaringType;
				if( dt == null )
				{
					break;
				}
				else
				{
					sb.Insert( b, dt.Name + "+" );
				}
			}

			// For arrays, the element type's name and generic arguments are written and "[]" goes
			// at the end. The assembly named is the element type's.
			var isArr = type.IsArray;
			if( isArr )
			{
				type = type.GetElementType();
			}

			sb.Append( type.Name );

			if( type.IsGenericType )
			{
				sb.Append( "[" );
				var first = true;
				foreach( Type gt in type.GetGenericArguments() )
				{
					if( !first )
						sb.Append( "," );

					first = false;

					sb.Append( "[" );

					EnsureTypeAttribute_TypeName( sb, gt );

					sb.Append( "]" );
				}

				sb.Append( "]" );
			}

			if( isArr )
			{
				sb.Append( "[]" );
			}

			sb.Append( ", " );
			sb.Append( type.Assembly.GetName().Name );
		}

		#endregion

		#region Identifiable

		/// <summary>
		/// Only objects that pass this check get ids and back-references, so value types, strings,
		/// Uri and IPAddress are always repeated in full.
		/// </summary>
		protected virtual bool IsIdentifiable( object o )
		{
			return !o.GetType().IsValueType && !( o is string ) && !( o is Uri ) && !( o is System.Net.IPAddress );
		}

		#endregion

		#region DoDictionary

		/// <summary>
		/// Each entry becomes a KVP element with Key and Value children, declared as the generic
		/// arguments or as object. The dictionary's own public members are written afterwards.
		/// </summary>
		private void DoDictionary( ContextInternal context, IDictionary dict )
		{
			context.Stack.Add( dict );
			int i = 0;
			foreach( object key in dict.Keys )
			{
				context.Stack.Add( i );
				context.Writer.WriteStartElement( "KVP" );

				WriteStartElement( context, "Key", dict.GetType().IsGenericType ? dict.GetType().GetGenericArguments()[ 0 ] : typeof( object ), key );
				WriteStartElement( context, "Value", dict.GetType().IsGenericType ? dict.GetType().GetGenericArguments()[ 1 ] : typeof( object ), dict[ key ] );

				context.Writer.WriteEndElement();
				context.Stack.RemoveAt( context.Stack.Count - 1 );

				i++;
			}

			// Members declared on Hashtable or Dictionary<,> are skipped. So are members matching
			// an IDictionary or IDictionary<K,V> property by name and type, such as Count and
			// Keys. The counter i is passed on, so entries and members are counted together.
			DoObject( context, dict, ( p ) =>
				p.DeclaringType != typeof( Hashtable ) &&
				( !p.DeclaringType.IsGenericType || p.DeclaringType.GetGenericTypeDefinition() != typeof( Dictionary<,> ) ) &&
				( ( typeof( IDictionary ).GetProperty( p.Name ) == null || typeof( IDictionary ).GetProperty( p.Name ).PropertyType != p.PropertyType ) &&
				( !p.DeclaringType.IsGenericType || p.DeclaringType.GetGenericArguments().Length != typeof( IDictionary<,> ).GetGenericArguments().Length || typeof( IDictionary<,> ).MakeGenericType( p.DeclaringType.GetGenericArguments() ).GetProperty( p.Name ) == null || typeof( IDictionary<,> ).MakeGenericType( p.DeclaringType.GetGenericArguments() ).GetProperty( p.Name ).PropertyType != p.PropertyType )
				)
				, ref i );

			// With no entries and no members, a single-space text child is written so the element
			// is not empty.
			if( i == 0 )
			{
				context.Writer.WriteString( " " );
			}

			context.Stack.RemoveAt( context.Stack.Count - 1 );
		}
		#endregion

		#region DoCollection
		/// <summary>
		/// The item type is the first generic argument, or object otherwise, so items of a
		/// non-generic collection type get a Type attribute.
		/// </summary>
		private void DoEnumerable( ContextInternal context, IEnumerable collection )
		{
			Type itemType = typeof( object );

			if( collection.GetType().IsGenericType )
			{
				itemType = collection.GetType().GetGenericArguments()[ 0 ];
			}

			int i = 0;

			context.Stack.Add( collection );
			foreach( object item in collection )
			{
				context.Stack.Add( i );

				WriteStartElement( context, "Item", itemType, item );
				context.Stack.RemoveAt( context.Stack.Count - 1 );

				i++;
			}

			// An empty collection gets a raw line break instead of content.
			if( i == 0 )
				context.Writer.WriteRaw( "\r\n" );

			context.Stack.RemoveAt( context.Stack.Count - 1 );
		}
		#endregion

		#region DoObjectC
		/// <summary>
		/// The counter is 0 only when no member was written, and then a single-space text child is
		/// added.
		/// </summary>
		private void DoObject( ContextInternal context, object o, Predicate<PropertyInfo>? isPropertySerialized )
		{
			var i = 0; // used to make sure generate some output
			DoObject( context, o, isPropertySerialized, ref i );

			if( i == 0 )
			{
				context.Writer.WriteString( " " );
			}
		}

		/// <summary>
		/// Only properties that are readable and writable, not indexed, not ignored and not
		/// Obsolete are written, followed by non-ignored public instance fields. index counts each
		/// member written and is shared with the caller.
		/// </summary>
		private void DoObject( ContextInternal context, object o, Predicate<PropertyInfo>? isPropertySerialized, ref int index )
		{
			context.Stack.Add( o );

			foreach( PropertyInfo p in o.GetType().GetPropertiesCached( BindingFlags.Instance | BindingFlags.Public ) )
			{
				if( p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsXmlIgnore() && p.GetCustomAttributes( typeof( ObsoleteAttribute ), true ).Length == 0 )
				{
					if( isPropertySerialized != null && !isPropertySerialized( p ) )
						continue;

					// A handler that sets Handled and leaves Value false drops the property. Any
					// other outcome writes it.
					var args = new XmlPropertyEventArgs( o, p );
					OnPropertyIsSerializedNeeded( args );
					if( args.Handled )
					{
						if( !args.Value )
						{
							continue;
						}
					}

					context.Stack.Add( p );
					object? propValue = p.GetValue( o, null );
					WriteStartElement( context, p.Name, p.PropertyType, propValue );
					index++;
					context.Stack.RemoveAt( context.Stack.Count - 1 );
				}
			}

			foreach( FieldInfo f in o.GetType().GetFieldsCached( BindingFlags.Instance | BindingFlags.Public ) )
			{
				if( f.IsXmlIgnore() )
				{
					continue;
				}

				context.Stack.Add( f );
				object? propValue = f.GetValue( o );
				WriteStartElement( context, f.Name, f.FieldType, propValue );
				index++;
				context.Stack.RemoveAt( context.Stack.Count - 1 );
			}

			context.Stack.RemoveAt( context.Stack.Count - 1 );
		}
		#endregion

		/// <summary>
		/// These are the writer and callbacks that special serializers see, bound by Serialize to
		/// the current call's context.
		/// </summary>
		public class Context : ContextBase
		{
			public XmlWriter Writer;
			public Action<string, Type, object?> WriteStartElement;

			public Action<Type, object?> WriteStartElementAttributes { get; internal set; }
			public Action<object?> SerializeValue;

			public Context( Dictionary<Type, object?> state, FollowUpList followUpList )
				: base( state, followUpList )
			{
			}
		}

		private class ContextInternal : Context
		{
			/// <summary>
			/// Reference equality gives separate ids to distinct objects even when they compare
			/// equal.
			/// </summary>
			public readonly Dictionary<object, int> Processed = new Dictionary<object, int>( ReferenceEqualityComparer<object>.Default );
			public bool ObjectIds;

			public ContextInternal( Dictionary<Type, object?> state, FollowUpList followUpList )
				: base( state, followUpList )
			{
			}
		}


		public XmlSerializerOptions Options { get; set; }

		public XmlSerializer()
		{
			Options = new XmlSerializerOptions();
		}

		/// <summary>
		/// Ids do not carry over between calls, because each call starts a new Processed map. When
		/// baseType is omitted, the Root element gets no Type attribute unless AlwaysOutputType is
		/// set.
		/// </summary>
		public void Serialize( XmlWriter writer, object? o, Type? baseType = null )
		{
			var context = new ContextInternal( _state, _followUpList ) { Writer = writer };
			context.WriteStartElement = ( name, t, value ) => WriteStartElement( context, name, t, value );
			context.WriteStartElementAttributes = ( t, value ) => WriteStartElementAttributes( context, t, value );
			context.SerializeValue = value => Do( context, value, null, false, false );

			switch( Options.ObjectIdsMode )
			{
				case XmlObjectIdsMode.Off:
					context.ObjectIds = false;
					break;

				case XmlObjectIdsMode.On:
					context.ObjectIds = true;
					break;

				// Both automatic modes behave the same as On here.
				case XmlObjectIdsMode.AutoRealTime:
				case XmlObjectIdsMode.AutoUsingReflection:
					context.ObjectIds = true;
					break;
			}

			if( context.Writer.WriteState == WriteState.Start )
			{
				context.Writer.WriteStartDocument();
			}

			if( baseType == null )
				baseType = o != null ? o.GetType() : typeof( object );

			WriteStartElement( context, "Root", baseType, o );

			// The document is ended only when the writer reports Prolog.
			if( writer.WriteState == WriteState.Prolog )
			{
				writer.WriteEndDocument();
			}
		}

		public event EventHandler<XmlPropertyEventArgs>? PropertyIsSerializedNeeded;

		protected virtual void OnPropertyIsSerializedNeeded( XmlPropertyEventArgs e )
		{
			PropertyIsSerializedNeeded?.Invoke( this, e );
		}
	}
}
