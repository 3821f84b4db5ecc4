/*
 * Gives named objects value identity: two objects are equal when their names match and their
 * runtime types are identical. Hashing and display text are built from the name too.
 */
using MisaZo.Interfaces;
using MisaZo.Objects;

namespace MisaZo.Objects {
	public abstract class NamedObjectBase : INamedObject {
		public NamedObjectBase() { }
		/// <summary>
		/// Copies only Name; a null source throws NullReferenceException.
		/// </summary>
		public NamedObjectBase(NamedObjectBase source) {
			Name = source.Name;
		}
		public NamedObjectBase(string name) {
			Name = name;
		}

		public string Name { get; set; }

		public override int GetHashCode() => NamedObjectCommon.GetHashCode(this);

		public override bool Equals(object obj) => this.Equals(obj as INamedObject);
		public virtual bool Equals(INamedObject obj) => NamedObjectCommon.Equals(this, obj);

		public override string ToString() => NamedObjectCommon.ToString(this);
	}
}

namespace MisaZo.Objects {
	using System;
	using MisaZo.Interfaces;
	using MisaZo.Attributes;

	[LoMI]
	public static class NamedObjectCommon {
		/// <summary>
		/// A null name hashes as the empty string. The hash follows the settable Name, so renaming
		/// an object changes its hash.
		/// </summary>
		public static int GetHashCode(INamedObject This) => (This.Name ?? "").GetHashCode();

		/// <summary>
		/// GetType is compared exactly, so a subclass instance never equals a base instance with
		/// the same name.
		/// </summary>
		public static Boolean Equals(INamedObject This, INamedObject obj) => 
			obj != null && This.Name == obj.Name && This.GetType() == obj.GetType();

		/// <summary>
		/// A type Foo named x gives "Foo - x".
		/// </summary>
		public static String ToString(INamedObject This) => This.GetType().Name + " - " + This.Name;
	}	
}
