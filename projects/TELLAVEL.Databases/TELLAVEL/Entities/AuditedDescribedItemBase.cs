/*
 * Adds a free-text Description to the audited named entity, in a variant typed by user and a
 * variant fixed to IUserBase. Each copy constructor first lets the base chain copy Id and Name,
 * then copies Description. It reads source directly, so source must not be null.
 */
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public abstract class AuditedDescribedItemBase<TUser> : AuditedNamedItemBase<TUser>, IDescribedObject where TUser : IUserBase, IHasId<int> {
        public AuditedDescribedItemBase() { }
        public AuditedDescribedItemBase(AuditedDescribedItemBase<TUser> source) : base(source) {
            Description = source.Description;
        }
        public string Description { get; set; }
    }


    [DataContractAttribute]
    public abstract class AuditedDescribedItemBase : AuditedNamedItemBase, IDescribedObject {
        public AuditedDescribedItemBase() { }
        public AuditedDescribedItemBase(AuditedDescribedItemBase source) : base(source) {
            Description = source.Description;
        }
        public string Description { get; set; }
    }
}
