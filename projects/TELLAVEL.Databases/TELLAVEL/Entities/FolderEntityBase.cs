/*
 * A folder entity whose parent is a folder of the same type. The interface setter casts, so
 * assigning anything other than IdValue<int, TFolder> throws InvalidCastException.
 */
using MisaZo.Interfaces;

namespace TELLAVEL.Entities {

    public abstract class FolderEntityBase<TFolder> : NamedItem<int>, IFolderEntity where TFolder : FolderEntityBase<TFolder> {
        public IdValue<int, TFolder> Parent { get; set; }

        IIdValueGet<IFolderEntity> IFolderEntity.Parent {
            get => Parent;
            set => Parent = (IdValue<int, TFolder>)value;
        }
    }

}
