/*
 * A handler signature that receives the sender and the collection change arguments.
 */
namespace PlatformSupport.Collections.Specialized
{
	public delegate void NotifyCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e);
}
