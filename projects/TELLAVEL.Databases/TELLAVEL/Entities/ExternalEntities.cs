/*
 * Links local entities to identifiers in external systems. Each external id names its
 * ExternalSystem and the external Value, with insert and update times. The generic subclasses
 * attach the local entity, and the user-based ones also attach a user. Separate classes hold
 * two-factor channels and tokens tied to a channel.
 */
using System;
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public abstract class ExternalIdBase : ItemWithId<int> {
        [DataMember]
        public ExternalSystem System { get; set; }
        [DataMember]
        public string Value { get; set; }
        /// <summary>
        /// The timestamps lack DataMember, so data-contract serialization carries only the
        /// inherited Id, System and Value from this base.
        /// </summary>
        public DateTime InsertDT { get; set; }
        public DateTime UpdateDT { get; set; }
    }

    [DataContractAttribute]
    public abstract class UserExternalIdBase : ExternalIdBase {
        [DataMember]
        public IUserBase User { get; set; }
    }


    [DataContractAttribute]
    public abstract class ExternalIdBase<TEntity> : ExternalIdBase where TEntity : IHasId<int> {
        [DataMember]
        public TEntity Entity { get; set; }
    }

    /// <summary>
    /// Declares its own Entity because it derives from UserExternalIdBase rather than from
    /// ExternalIdBase&lt;TEntity&gt;.
    /// </summary>
    [DataContractAttribute]
    public abstract class UserExternalIdBase<TEntity> : UserExternalIdBase where TEntity : IHasId<int> {
        [DataMember]
        public TEntity Entity { get; set; }
    }


    public class ExternalSystem : NamedItem<int> { }

    public class ExternalTwoFactorAuthenticationChannel : NamedItem<int> {
        public string TokenRegex { get; set; }
        public string ReceiveAddress { get; set; }
    }

    public class ExternalTwoFactorAuthenticationToken : ItemWithId<int> {
        public ExternalTwoFactorAuthenticationChannel Channel { get; set; }
        public string Token { get; set; }
        /// <summary>
        /// A token's age can be measured from InsertDT.
        /// </summary>
        public DateTime InsertDT { get; set; }
    }


}
