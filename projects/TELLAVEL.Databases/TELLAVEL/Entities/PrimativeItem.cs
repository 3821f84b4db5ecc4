/*
 * Wraps one value of type TValue as an audited collection row owned by TOwner. The non-generic
 * Value setter casts, so a value of another type throws InvalidCastException.
 */
using TELLAVEL.Entities.Interfaces;

namespace TELLAVEL.Entities {
    public class PrimitiveItem<TOwner, TValue> : SpecialCollectionItemBase<TOwner>, IPrimitiveItem<TValue> {

        public virtual TValue Value { get; set; }

        public virtual AuditInfoDeleted<IUserBase> Audit { get; set; }

        object IPrimitiveItem.Value {
            get => Value;
            set => Value = (TValue)value;
        }

    }
}
