/*
 * Tree node that holds child items; the copy constructor and Clone copy the name into a new list
 * of the same child objects, so children are shared rather than cloned.
 */
namespace MisaZo.Types;

using System.Collections.Generic;

public class TreeFolder : TreeItemBase
{
	public TreeFolder()
	{
		Items = new List<TreeItemBase>();
	}

	public TreeFolder(TreeFolder source)
		: base(source)
	{
		Items = new List<TreeItemBase>(source.Items);
	}

	public IList<TreeItemBase> Items { get; set; }

	public override object Clone()
	{
		return new TreeFolder(this);
	}

	public override string ToString()
	{
		// Returns Name, which is null for a folder made with the default constructor.
		return Name;
	}
}
