/*
 * Adds a Name to audited entities, in the same user-typed and IUserBase-typed shapes as the
 * audited base. The copy constructors copy Id through the base chain and then Name; Audit is not
 * copied.
 */
using System.Runtime.Serialization;
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public abstract class AuditedNamedItemBase<TUser> : AuditedItemWithIdBase<TUser>, INamedObject where TUser : IUserBase, IHasId<int> {

        [DataMember]
        public string Name { get; set; } = null;

        public AuditedNamedItemBase() { }
        /// <summary>
        /// The base chain dereferences source without a check, so a null source throws
        /// NullReferenceException.
        /// </summary>
        public AuditedNamedItemBase(AuditedNamedItemBase<TUser> source) : base(source) { Name = source.Name; }

    }


    [DataContractAttribute]
    public abstract class AuditedNamedItemBase : AuditedItemWithIdBase, INamedObject {

        [DataMember]
        public string Name { get; set; } = null;

        public AuditedNamedItemBase() { }
        public AuditedNamedItemBase(AuditedNamedItemBase source) : base(source) { Name = source.Name; }

    }
}
