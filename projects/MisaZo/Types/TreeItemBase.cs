/*
 * Abstract named tree node that implements ICloneable; each subclass supplies Clone, and the copy
 * constructor copies Name.
 */
namespace MisaZo.Types;

using System;

public abstract class TreeItemBase : ICloneable
{
    public abstract object Clone();

    public TreeItemBase()
    {
        Name = null;
    }

    public TreeItemBase(TreeItemBase source)
    {
        Name = source.Name;
    }

    public String Name { get; set; }
}
