/*
 * A row linking an owner to one referenced entity, with its own Id and audit record. The
 * non-generic Reference view casts: reading requires the reference to implement IHasGenericId, and
 * writing requires a TReference; otherwise InvalidCastException is thrown.
 */
using System.Diagnostics;
using TELLAVEL.Entities.Interfaces;

namespace TELLAVEL.Entities {
    public class ManyToMany<TOwner, TReference> : SpecialCollectionItemBase<TOwner>, IManyToMany<TReference> where TReference : class {

        public ManyToMany() { }
        public ManyToMany(TReference reference) { Reference = reference; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        TReference f = default(TReference);

        public virtual TReference Reference {
            get => f;
            set => f = value;
        }

        public virtual AuditInfoDeleted<IUserBase> Audit { get; set; }

        IHasGenericId IManyToMany.Reference {
            get => (IHasGenericId)Reference;
            set => Reference = (TReference)(object)value;
        }
    }

}
