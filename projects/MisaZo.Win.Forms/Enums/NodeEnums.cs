using System;

namespace MisaZo.Win.Forms.Enums
{
	/// <summary> Whether a tree node's children are loaded: Add loads them as soon as the node is added. </summary>
	public enum NodePopulationMode
	{
		NotPopulated,
		Add,
		Populated,
	}

	/// <summary> Where a node shows: in the tree, in the list that follows the tree, or both. </summary>
	[Flags]
	public enum NodeVisibility
	{
		None = 0,
		Tree = 1,
		List = 2,
		/// <summary>
		/// Tree | List equals 3, so test single flags with HasFlag rather than with equality.
		/// </summary>
		TreeAndList = Tree | List,
	}
}
