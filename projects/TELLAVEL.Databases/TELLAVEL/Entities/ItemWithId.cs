/*
 * Base for entities with a struct Id, defining equality by Id. Two entities with assigned ids are
 * equal when their ids match, while entities that still hold the default id fall back to reference
 * identity. Equality also accepts IIdValue references, so an entity can be compared against an
 * id-and-value pointer. The hash code and ToString both come from Id.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute, Serializable]
    public class ItemWithId<I> : IHasId<I>, IHasGenericId where I : struct {

        /// <summary>
        /// object.Equals handles null on either side before calling the left instance's Equals, so
        /// == returns false rather than throwing when one operand is null.
        /// </summary>
        public static bool operator ==(ItemWithId<I> left, ItemWithId<I> right)
            => object.Equals(left, right);

        public static bool operator !=(ItemWithId<I> left, ItemWithId<I> right)
            => !object.Equals(left, right);

        public ItemWithId(ItemWithId<I> source) {
            this.Id = source.Id;
        }
        public ItemWithId() { }

        [DataMember]
        public I Id {
            get;
            set;
        }
        public object GenericId {
            get => Id;
            // The cast unboxes, so setting a boxed value of another type, such as a long for an
            // int id, throws InvalidCastException.
            set => Id = (I)value;
        }

        public override bool Equals(object obj) {
            if (obj == null) return false;
            if (obj is IHasId<I> hasId) return Equals(hasId);
            if (obj is IIdValue iIdValue) return Equals(iIdValue);
            return false;
        }
        public bool Equals(IHasId<I> obj) {
            if (obj == null) return false;
            var ti1 = GetType();
            var ti2 = obj.GetType();
            // Types related by inheritance in either direction can be compared; unrelated types
            // throw ArgumentException instead of returning false.
            if (ti1 != ti2 && !ti1.IsAssignableFrom(ti2) && !ti2.IsAssignableFrom(ti1))
                throw new ArgumentException("Unable to check equality because this entity is a '" + ti1.Name + "' and compared entity is '" + ti2.Name + "'.");
            // Example: two instances of one type with Id 5 are equal, but an unsaved instance with
            // Id 0 equals only itself, even when compared with another instance that has Id 0.
            if (!object.Equals(Id, default(I)) && !object.Equals(obj.Id, default(I)))
                return object.Equals(Id, obj.Id);
            return ReferenceEquals(this, obj);
        }
        public bool Equals(IIdValue obj) {
            if (obj == null) return false;
            var ti1 = GetType();
            // The entity type is taken as the last generic argument of the IdValue's runtime type,
            // for example Customer in IdValue<int, Customer>.
            var ti2 = obj.GetType().GetGenericArguments().Last();
            if (ti1 != ti2 && !ti1.IsAssignableFrom(ti2) && !ti2.IsAssignableFrom(ti1))
                throw new ArgumentException("Unable to check equality because this entity is a '" + ti1.Name + "' and compared IdValue is '" + ti2.Name + "'.");
            if (!object.Equals(Id, default(I)) && !object.Equals(obj.GenericId, default(I)))
                return object.Equals(Id, obj.GenericId);
            // When either id is unset but the IdValue holds a loaded entity, the entity is
            // compared against that value by the rules above.
            if (obj.HasValue) return Equals((IHasId<I>)obj.GenericValue);
            return false;
        }

        /// <summary>
        /// The hash follows Id, so it changes when an id is assigned, and all unsaved instances
        /// share the hash of the default id.
        /// </summary>
        public override int GetHashCode() => Id.GetHashCode();

        public override string ToString() => Id.ToString();

    }

}
