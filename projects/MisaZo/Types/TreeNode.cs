using System.Collections.Generic;

namespace MisaZo.Types
{
	/// <summary> A node of a tree built from a flat list. </summary>
	public class TreeNode<T>
	{
		public T Value { get; set; }
		/// <summary>
		/// Getter-only and set at creation, so Children is never null.
		/// </summary>
		public List<TreeNode<T>> Children { get; } = new List<TreeNode<T>>();
	}
}
