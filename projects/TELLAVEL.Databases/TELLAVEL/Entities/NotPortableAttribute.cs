/*
 * Attribute for marking properties; it can be applied only to properties.
 */
using System;

namespace TELLAVEL.Entities {

    [AttributeUsage(AttributeTargets.Property)]
    public class NotPortableAttribute : Attribute {
        public NotPortableAttribute() { }
    }

}
