 
/*
 * Exposes a CollectionChanged event for observers of a collection.
 */
namespace PlatformSupport.Collections.Specialized 
{
	public interface INotifyCollectionChanged
	{
        event NotifyCollectionChangedEventHandler CollectionChanged;
	}
}
