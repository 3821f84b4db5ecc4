/*
 * Declares collection item contracts: an owner, a many-to-many link's reference, or a primitive
 * value, each typed variant hiding its untyped property with new.
 */
namespace TELLAVEL.Entities.Interfaces {

    public interface ISpecialCollectionItem {
        object Owner { get; }
    }

    public interface IManyToMany {
        IHasGenericId Reference { get; set; }
    }

    public interface IManyToMany<TReference> : IManyToMany {
        new TReference Reference { get; set; }
    }

    public interface IPrimitiveItem {
        object Value { get; set; }
    }

    public interface IPrimitiveItem<TValue> : IPrimitiveItem {
        new TValue Value { get; set; }
    }
}
