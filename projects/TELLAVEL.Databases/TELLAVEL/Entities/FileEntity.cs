/*
 * Holds file content plus metadata on a described item; the entity owns the stream and releases it
 * in Dispose.
 */
using System.IO;
using System.Runtime.Serialization;
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {
    [DataContractAttribute]
    public class FileEntity<TId> : DescribedItem<TId>, IFileEntity where TId : struct {

        [DataMember]
        public string MimeType { get; set; }
        [DataMember]
        public Stream Data { get; set; }
        long _size;

        [DataMember]
        public long Size {
            // Reports the live stream length when Data is set and falls back to the stored value
            // otherwise. A size set while Data exists is therefore ignored until Data is cleared.
            get => Data?.Length ?? _size;
            set => _size = value;
        }

        public void Dispose() {
            Data?.Dispose();
        }

    }
}
