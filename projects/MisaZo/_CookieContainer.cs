/*
 * Lists every cookie in a CookieContainer by reading its private fields through reflection: the
 * domain table, then each domain's path list, then each path's cookie collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;

namespace MisaZo
{
    public static class _CookieContainer_Extensions
    {
        /// <summary>
        /// FirstOrDefault yields null if no field has this name, and GetValue then fails.
        /// </summary>
        static readonly FieldInfo _domainTableField = typeof(CookieContainer).GetRuntimeFields()
                                                               .FirstOrDefault(x => x.Name ==
                                                                       "m_domainTable");

        /// <summary>
        /// Type.GetType returns null when this type cannot be resolved, so the next initializer
        /// throws and the whole class fails its static initialization.
        /// </summary>
        static readonly Type _pathListType = Type.GetType("System.Net.PathList, System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089");

        static readonly FieldInfo _valueListField = _pathListType.GetRuntimeFields().FirstOrDefault(x => x.Name == "m_list");

        /// <summary>
        /// This is an iterator, so the reflection reads happen only while the result is enumerated.
        /// </summary>
        public static IEnumerable<Cookie> GetAllCookies(this CookieContainer This)
        {
            var domains = (IDictionary)_domainTableField.GetValue(This);
            foreach (DictionaryEntry kvpDomain in domains)
            {
                var pathList = (SortedList)_valueListField.GetValue(kvpDomain.Value);
                foreach (DictionaryEntry kvpPath in pathList)
                {
                    var cookies = (CookieCollection)kvpPath.Value;
                    foreach (Cookie cookie in cookies)
                    {
                        yield return cookie;
                    }
                }
            }
        }
    }
}
