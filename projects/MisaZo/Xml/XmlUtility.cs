/*
 * Reflection helpers for XML: a short type name that drops the generic arity suffix and prefixes
 * arrays with "Array_", and the rule deciding which members are never written.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace MisaZo.Xml
{
	internal static class XmlUtility
	{
		#region GetTypeNameForXml
		public static string GetTypeNameForXml( Type type )
		{
			string typeName;
			if( type.IsGenericType && type.Name.IndexOf( "`" ) >= 0 )
			{
				typeName = type.Name.Substring( 0, type.Name.IndexOf( "`" ) );
			}
			else if( type.IsArray )
			{
				// For example, int[] gives "Array_Int32" and List<int> gives "List".
				typeName = "Array_" + GetTypeNameForXml( type.GetElementType() );
			}
			else
			{
				typeName = type.Name;
			}
			return typeName;
		}
		#endregion

		public static bool IsXmlIgnore( this MemberInfo memberInfo )
		{
			// A member is ignored if it has XmlIgnore or Obsolete, and
			// NetworkCredential.SecurePassword is always ignored.
			return memberInfo.GetCustomAttributesCached( typeof( XmlIgnoreAttribute ), true ).Length != 0 ||
				 memberInfo.GetCustomAttributesCached( typeof( ObsoleteAttribute ), true ).Length != 0 ||
				 ( memberInfo.DeclaringType == typeof( System.Net.NetworkCredential ) && memberInfo.Name == "SecurePassword" );
		}
	}
}
