/*
 * A list that also raises events carrying the item and its index when items are added or removed.
 */
using System;
using System.Collections.Generic;
using MisaZo.Types;

namespace MisaZo.Interfaces
{
	public interface IObservableList<T> : IList<T>
	{
		event EventHandler<ObservableList<T>.ItemEventArgs> ItemAdded;
		event EventHandler<ObservableList<T>.ItemEventArgs> ItemRemoved;
	}
}
