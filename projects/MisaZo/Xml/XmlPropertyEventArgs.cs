using System;
using System.Reflection;
using MisaZo.Events;

namespace MisaZo.Xml
{
	/// <summary>
	///   Параметры событий свойства объекта в сериализаторе Xml.
	/// </summary>
	public class XmlPropertyEventArgs : NeedValueEventArgs<bool>
	{
		/// <summary>
		///   Создает экземпляр.
		/// </summary>
		/// <param name="obj">Объект свойства.</param>
		/// <param name="propertyInfo">Информация о свойстве.</param>
		public XmlPropertyEventArgs(object obj, PropertyInfo propertyInfo)
		{
			// Both arguments are stored as given, with no null checks.
			Object = obj;
			PropertyInfo = propertyInfo;
			// Value starts as true, so any handler that leaves it untouched yields true.
			Value = true;
		}

		/// <summary>
		///   Объект свойства.
		/// </summary>
		public object Object { get; }

		/// <summary>
		///   Информация о свойстве.
		/// </summary>
		public PropertyInfo PropertyInfo { get; }
	}
}
