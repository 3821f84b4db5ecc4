/*
 * A file entity placed in a folder of type TFolder. The interface view casts in both directions,
 * so only an IdValue<int, TFolder> can be assigned through IFolderedFileEntity.
 */
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {
    public class FolderedFileEntityBase<TId, TFolder> : FileEntity<TId>, IFolderedFileEntity where TId : struct where TFolder : IFolderEntity, new() {
        public IdValue<int, TFolder> Folder { get; set; }

        IIdValueGet<IFolderEntity> IFolderedFileEntity.Folder {
            get => (IIdValueGet<IFolderEntity>)Folder;
            set => Folder = (IdValue<int, TFolder>)value;
        }

    }

}
