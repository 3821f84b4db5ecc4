using TELLAVEL.Entities;

namespace TELLAVEL.Databases.Objects;

public class ObjectBase<TId> : NamedItem<TId> where TId : struct
{
    public ObjectBase()
    {
    }

    public ObjectBase(string name) => Name = name;

    public ObjectBase(ObjectBase<TId> source) : base(source) => this.System = source.System;

    public bool System { get; set; }

    public override bool Equals(object obj) => Equals(obj as ObjectBase<TId>);

    /// <summary> Equal when of the same type and with the same id, or with the same name where one has no id (a name that refers to an object read from the server). </summary>
    public virtual bool Equals(ObjectBase<TId> obj) =>
        obj is not null && GetType() == obj.GetType() && (Equals(Id, default(TId)) || Equals(obj.Id, default(TId))
            ? Name == obj.Name
            : base.Equals((IHasId<TId>)obj));

    /// <summary> Of the type alone: one id joins two names, and one name two ids, so neither can go into it. </summary>
    public override int GetHashCode() => base.GetType().GetHashCode();
}

public class ObjectBase : ObjectBase<int>
{
    public ObjectBase()
    {
    }

    public ObjectBase(string name) : base(name)
    {
    }

    public ObjectBase(ObjectBase source) : base(source)
    {
    }
}
