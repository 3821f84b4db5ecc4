/*
 * Stores a phone number as its country and the number text. The insert audit part has no
 * DataMember, so data-contract serialization leaves it out.
 */
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public class PhoneNumber : ItemWithId<int> {
        [DataMember]
        public PhoneCountry Country { get; set; } = null;
        [DataMember]
        public string Number { get; set; } = null;

        public PhoneNumber() { }
        public PhoneNumber(PhoneCountry country, string number) {
            Country = country;
            Number = number;
        }

        public AuditInfoPart<IUserBase> Insert { get; set; }

    }

}
