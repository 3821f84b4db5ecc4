/*
 * Audit records for entities: each record holds one part per event (insert, update and, in the
 * full variants, delete), and each part carries a timestamp, an IP address and, in the generic
 * parts, a reference to the acting user. There are two parallel families, one keyed by a user type
 * with a struct id and one keyed by the user type alone. Explicit interface members expose every
 * generic part as the non-generic IAuditInfoPart, so callers can read audits without knowing the
 * user type. The deleted variants replace the delete part with a single flag. Copy constructors
 * accept null and leave the new record empty in that case.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute, Serializable]
    public class AuditInfoPart : IAuditInfoPart {
        [DataMember]
        public DateTime DT { get; set; }
        /// <summary>
        /// XmlIgnore keeps the address out of XmlSerializer output, while DataMember still includes
        /// it in data-contract serialization.
        /// </summary>
        [DataMember, XmlIgnore]
        public System.Net.IPAddress IP { get; set; }
    }

    [DataContractAttribute, Serializable]
    public class AuditInfoBase<TUserId, TUser> : IAuditInfoBase where TUserId : struct where TUser : IHasId<TUserId> {
        public AuditInfoBase() { }
        /// <summary>
        /// Copies the part references, so the new record and the source share the same part
        /// objects; changing a part's DT through one shows in the other.
        /// </summary>
        public AuditInfoBase(AuditInfoBase<TUserId, TUser> source) : this() {
            if (source != null) {
                Insert = source.Insert;
                Update = source.Update;
            }
        }
        [DataMember]
        public AuditInfoPart<TUserId, TUser> Insert { get; set; }
        [DataMember]
        public AuditInfoPart<TUserId, TUser> Update { get; set; }
        /// <summary>
        /// These explicit implementations let code typed to IAuditInfoBase read the parts without
        /// the generic user arguments.
        /// </summary>
        IAuditInfoPart IAuditInfoBase.Insert => Insert;
        IAuditInfoPart IAuditInfoBase.Update => Update;
    }

    [DataContractAttribute, Serializable]
    public class AuditInfo<TUserId, TUser> : AuditInfoBase<TUserId, TUser>, IAuditInfo where TUserId : struct where TUser : IHasId<TUserId> {
        public AuditInfo() { }
        /// <summary>
        /// The base constructor copies Insert and Update, and this one adds Delete; a null source
        /// yields an all-null record.
        /// </summary>
        public AuditInfo(AuditInfo<TUserId, TUser> source) : base(source) {
            if (source != null) {
                Delete = source.Delete;
            }
        }
        [DataMember]
        public AuditInfoPart<TUserId, TUser> Delete { get; set; }
        IAuditInfoPart IAuditInfo.Delete => Delete;
    }

    [DataContractAttribute, Serializable]
    public class AuditInfoBase<TUser> : IAuditInfoBase {
        public AuditInfoBase() { }
        public AuditInfoBase(AuditInfoBase<TUser> source) : this() {
            if (source != null) {
                Insert = source.Insert;
                Update = source.Update;
            }
        }
        [DataMember]
        public AuditInfoPart<TUser> Insert { get; set; }
        [DataMember]
        public AuditInfoPart<TUser> Update { get; set; }
        IAuditInfoPart IAuditInfoBase.Insert => Insert;
        IAuditInfoPart IAuditInfoBase.Update => Update;
    }

    [DataContractAttribute, Serializable]
    public class AuditInfo<TUser> : AuditInfoBase<TUser>, IAuditInfo {
        public AuditInfo() { }
        public AuditInfo(AuditInfo<TUser> source) : base(source) {
            if (source != null) {
                Delete = source.Delete;
            }
        }
        [DataMember]
        public AuditInfoPart<TUser> Delete { get; set; }
        IAuditInfoPart IAuditInfo.Delete => Delete;
    }

    [DataContractAttribute, Serializable]
    public class AuditInfoDeleted<TUser> : AuditInfoBase<TUser>, IAuditInfoDeleted {
        public AuditInfoDeleted() { }
        /// <summary>
        /// Chains to this() rather than to the copying base constructor, so Insert and Update are
        /// copied here alongside Deleted.
        /// </summary>
        public AuditInfoDeleted(AuditInfoDeleted<TUser> source) : this() {
            if (source != null) {
                Insert = source.Insert;
                Update = source.Update;
                Deleted = source.Deleted;
            }
        }
        /// <summary>
        /// Takes the place of a delete part: the deleted variants record only whether the entity is
        /// deleted, not who deleted it or when.
        /// </summary>
        [DataMember]
        public bool Deleted { get; set; }
    }

    [DataContractAttribute, Serializable]
    public class AuditInfoDeleted<TUserId, TUser> : AuditInfoBase<TUserId, TUser>, IAuditInfoDeleted where TUserId : struct where TUser : IHasId<TUserId> {
        public AuditInfoDeleted() { }
        public AuditInfoDeleted(AuditInfoDeleted<TUserId, TUser> source) : base(source) {
            if (source != null) {
                Deleted = source.Deleted;
            }
        }
        [DataMember]
        public bool Deleted { get; set; }
    }

    [DataContractAttribute, Serializable]
    public class AuditInfoPart<TUserId, TUser> : AuditInfoPart where TUserId : struct where TUser : IHasId<TUserId> {
        [DataMember]
        public IIdValueGet<TUserId, TUser> User { get; set; }
    }


    [DataContractAttribute, Serializable]
    public class AuditInfoPart<TUser> : AuditInfoPart {
        [DataMember]
        public IIdValueGet<TUser> User { get; set; }
    }

    [Serializable]
    public class AuditInfoPartUsername : AuditInfoPart, IAuditInfoPartUsername {
        /// <summary>
        /// Records the acting user as a name string instead of a user reference; unlike the generic
        /// parts, this property has no DataMember attribute.
        /// </summary>
        public string Username { get; set; }
    }
}
