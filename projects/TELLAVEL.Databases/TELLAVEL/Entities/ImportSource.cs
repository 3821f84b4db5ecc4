/*
 * A named, described and audited origin of imported data, plus a record tying one entity,
 * identified by type name and long id, to its source.
 */
using System.Runtime.Serialization;

namespace TELLAVEL.Entities {

    [DataContractAttribute]
    public class ImportSource : AuditedDescribedItemBase {

    }

    public class ImportSourceAttribute : ItemWithId<long> {
        public string TypeName { get; set; }
        public long EntityId { get; set; }
        public IdValue<int, ImportSource> ImportSource { get; set; }
    }

}
