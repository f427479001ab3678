/*
 * Keeps a unit moving by starting a new trip, via TravelToTag with the navigator's AllowedTags as
 * the tag, whenever its UnitNavigator reports a destination reached.
 */
using UnityEngine;

namespace Pegasus.Navigation
{
	using UnityEngine.Events;

	[RequireComponent(typeof(UnitNavigator))]
	public class UnitNavigatorRandomTarget : MonoBehaviour
	{
		private void Start()
		{
			var nav = GetComponent<UnitNavigator>();
			nav.DestinationReached.AddListener(OnDestinationReached);
		}

		private void OnDestinationReached(UnitNavigator unit, UnitNavigation.Node node)
		{
			// Progress clamps path offset over path length to 0..1, so 1 means the current path
			// was followed to its end.
			if (unit.CurrentPath == null || unit.Progress >= 1)
			{
				unit.TravelToTag(unit.AllowedTags);
			}
		}
	}
}
