using System;
using System.Collections;

namespace PlatformSupport.Collections.Specialized
{
	/// <summary>
	/// What changed in a collection: the action and the items added or removed.
	/// </summary>
	public class NotifyCollectionChangedEventArgs : EventArgs
	{
		public NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction action, IList newItems = null, IList oldItems = null)
		{
			Action = action;
			NewItems = newItems;
			OldItems = oldItems;
		}

		public NotifyCollectionChangedAction Action { get; private set; }

		public IList NewItems { get; private set; }

		public IList OldItems { get; private set; }
	}
}
