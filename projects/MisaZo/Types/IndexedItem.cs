namespace MisaZo.Types
{
	/// <summary> An item with its position in a sequence. </summary>
	public class IndexedItem<T>
	{
		/// <summary>
		/// Index is stored as given and is never checked against any sequence.
		/// </summary>
		public IndexedItem(T item, int index)
		{
			Item = item;
			Index = index;
		}

		public T Item { get; }
		public int Index { get; }
	}
}
