/*
 * Holds an entity reference as an id, optionally with the loaded entity. While the entity is
 * present, its own Id is the reference's Id, and setting a different id drops the entity.
 */
using System;
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    /// <summary> A reference to an entity by its id, with the entity itself where it is loaded. </summary>
    [DataContractAttribute, Serializable]
    public class IdValue<TId, TEntity> : IIdValueGet<TId, TEntity>, IIdValue where TId : struct where TEntity : IHasId<TId> {

        public IdValue() { }
        public IdValue(TId id) { Id = id; }
        public IdValue(TEntity value) { Value = value; }

        TId _id;
        TEntity _value;

        [DataMember]
        public TId Id {
            get => _value != null ? _value.Id : _id;
            set {
                _id = value;
                // Setting an id equal to the loaded entity's keeps the entity.
                if (_value != null && !Equals(_value.Id, value)) _value = default;
            }
        }

        public TEntity Value {
            get => _value;
            // Setting Value leaves _id unchanged, and that value shows again once Value is set to
            // null.
            set => _value = value;
        }

        public bool HasValue => _value != null;
        object IIdValue.GenericId => Id;
        object IIdValue.GenericValue => Value;

        public override string ToString() => Id.ToString();
    }
}
