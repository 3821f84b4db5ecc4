/*
 * Declares the entity contracts: ids typed or as object, id references that may carry the loaded
 * entity (implemented by IdValue), audit stamps of time and IP address for insert, update and
 * delete, and file entities with stream data, optionally placed in folders that form a tree
 * through Parent.
 */
using System;
using System.IO;

namespace TELLAVEL.Entities {

    public interface IHasId<TId> {
        TId Id { get; set; }
    }

    public interface IHasGenericId {
        object GenericId { get; set; }
    }

    public interface IIdValue {
        object GenericId { get; }
        bool HasValue { get; }
        object GenericValue { get; }
    }

    /// <summary>
    /// Covariant in T, so a reference to a derived entity can be read as one to its base.
    /// </summary>
    public interface IIdValueGet<out T> {
        T Value { get; }
    }

    public interface IIdValueGet<TId, out T> : IIdValueGet<T> {
        TId Id { get; }
    }

    public interface IUserBase { }

    public interface IAuditInfoPart {
        DateTime DT { get; }
        System.Net.IPAddress IP { get; }
    }

    public interface IAuditInfoPartUsername : IAuditInfoPart {
        string Username { get; }
    }

    public interface IAuditInfoBase {
        IAuditInfoPart Insert { get; }
        IAuditInfoPart Update { get; }
    }

    public interface IAuditInfo : IAuditInfoBase {
        IAuditInfoPart Delete { get; }
    }

    /// <summary>
    /// Marks deletion with a flag instead of the Delete stamp that IAuditInfo has.
    /// </summary>
    public interface IAuditInfoDeleted : IAuditInfoBase {
        bool Deleted { get; }
    }

    public interface IAuditedItem {
        IAuditInfoDeleted Audit { get; }
    }

    public interface IDescribedObject {
        string Description { get; set; }
    }

    public interface IPortableEntity { }

    public interface IFileEntity : IDisposable {
        string MimeType { get; set; }
        Stream Data { get; set; }
        long Size { get; set; }
    }

    public interface IFolderEntity : IHasId<int> {
        IIdValueGet<IFolderEntity> Parent { get; set; }
    }

    public interface IFolderedFileEntity : IFileEntity {
        IIdValueGet<IFolderEntity> Folder { get; set; }
    }
}
