/*
 * Root for audited entities with an int Id. It pairs ItemWithId with an AuditInfoDeleted record
 * whose user is either a caller-chosen type or IUserBase. Explicit IAuditedItem.Audit exposes both
 * shapes through one interface.
 */
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public abstract class AuditedItemWithIdBase<TUser> : ItemWithId<int>, IAuditedItem where TUser : IUserBase, IHasId<int> {

        public AuditedItemWithIdBase() { }
        /// <summary>
        /// Copies only Id through ItemWithId; Audit is left null, so the copy starts with no audit
        /// history.
        /// </summary>
        public AuditedItemWithIdBase(AuditedItemWithIdBase<TUser> source) : base(source) { }

        [DataMember]
        public virtual AuditInfoDeleted<int, TUser> Audit { get; set; }
        IAuditInfoDeleted IAuditedItem.Audit => Audit;

    }


    [DataContractAttribute]
    public abstract class AuditedItemWithIdBase : ItemWithId<int>, IAuditedItem {

        public AuditedItemWithIdBase() { }
        public AuditedItemWithIdBase(AuditedItemWithIdBase source) : base(source) { }

        [DataMember]
        public virtual AuditInfoDeleted<IUserBase> Audit { get; set; }
        IAuditInfoDeleted IAuditedItem.Audit => Audit;

    }
}
