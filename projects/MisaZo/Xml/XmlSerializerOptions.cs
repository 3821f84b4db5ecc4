using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using MisaZo.Enums;

namespace MisaZo.Xml
{
	/// <summary>
	///   Поддерживает некоторые сложные типы.
	/// </summary>
	public class XmlSerializerOptions
	{
		/// <summary>
		/// Ids default to AutoUsingReflection, and EarlySerializers starts empty. The first
		/// serializer whose Serialize returns true handles the value, so list order decides which
		/// one wins when several match.
		/// </summary>
		public XmlSerializerOptions()
		{
			ObjectIdsMode = XmlObjectIdsMode.AutoUsingReflection;
			Serializers = new List<IXmlSpecialSerializer>();
			EarlySerializers = new List<IXmlSpecialSerializer>();
			TypeNameShorts = new Dictionary<Type, string>();
			Serializers.Add(new PrimitiveSerializer());
			Serializers.Add(new StringSerializer());
			Serializers.Add(new EnumSerializer());
			Serializers.Add(new GuidSerializer());
			Serializers.Add(new DateSerializer());
			Serializers.Add(new TimeSpanSerializer());
			Serializers.Add(new UriSerializer());
			Serializers.Add(new DirectoryInfoSerializer());
			Serializers.Add(new IPAddressSerializer());
			Serializers.Add(new KeyValuePairSerializer());
			Serializers.Add(new ByteArraySerializer());
			Serializers.Add(new StreamSerializer());
			Serializers.Add(new FileInfoSerializer());
		}

		/// <summary>
		///   Конструктор копирования.
		/// </summary>
		/// <param name="source">Источник копирования.</param>
		public XmlSerializerOptions(XmlSerializerOptions source)
		{
			// The lists are new, but the serializer instances in them are shared with source.
			// TypeNameShorts is also copied into a new dictionary, so later edits to one options
			// object do not affect the other.
			Serializers = source.Serializers.ToList();
			EarlySerializers = source.EarlySerializers.ToList();
			RepeatObject = source.RepeatObject;
			PreventCircularDependencies = source.PreventCircularDependencies;
			ObjectIdsMode = source.ObjectIdsMode;
			OutputCommonConcreteTypes = source.OutputCommonConcreteTypes;
			AlwaysOutputType = source.AlwaysOutputType;
			TypeNameShorts = new Dictionary<Type, string>(source.TypeNameShorts);
		}

		/// <summary>
		///   Последовательность сериализаторов для всех операций.
		/// </summary>
		public IList<IXmlSpecialSerializer> Serializers { get; set; }

		/// <summary>
		///   Последовательность сериализаторов для первого символа в операции.
		/// </summary>
		public IList<IXmlSpecialSerializer> EarlySerializers { get; set; }

		/// <summary>
		///   Действие серализатора при повторном использовании уже сериализованного объекта.
		/// </summary>
		public bool RepeatObject { get; set; }

		/// <summary>
		///   Предотвращать циклические ссылки.
		/// </summary>
		public bool PreventCircularDependencies { get; set; }

		/// <summary>
		///   Режим использования номеров объектов.
		/// </summary>
		[DefaultValue(XmlObjectIdsMode.AutoUsingReflection)]
		public XmlObjectIdsMode ObjectIdsMode { get; set; }

		/// <summary>
		///   Разрешить, чтобы серализатор, при возникновении подходящих условий, указывал реализацию интерфейсов и абстрактных классов, вместо указания интерфейса.
		/// </summary>
		[DefaultValue(false)]
		public bool OutputCommonConcreteTypes { get; set; }

		/// <summary>
		///   Всегда выводить тип даже если по информации имени свойства и его типа можно определить фактическую информацию о типе.
		/// </summary>
		[DefaultValue(false)]
		public bool AlwaysOutputType { get; set; }

		/// <summary>
		/// The key must be the exact type, and the text written is the whole Type attribute value,
		/// including the assembly part.
		/// </summary>
		public IDictionary<Type, string> TypeNameShorts { get; set; }
	}
}
