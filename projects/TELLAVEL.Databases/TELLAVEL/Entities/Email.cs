/*
 * Stores an email address with an optional display name and an insert audit part. The convenience
 * constructor leaves Name null when it is omitted. Insert has no DataMember, so data-contract
 * serialization skips it.
 */
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public class EmailAddress : ItemWithId<int> {

        [DataMember]
        public string Address { get; set; } = null;

        public EmailAddress() { }
        public EmailAddress(string address, string name = null) {
            Address = address;
            Name = name;
        }

        [DataMember]
        public string Name { get; set; }

        public AuditInfoPart<IUserBase> Insert { get; set; }

    }

}
