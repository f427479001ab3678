/*
 * Shows one pending reward entry as a chat-style line with its source, item count and age, plus
 * one RewardItem child for each reward. Init stores the entry and a callback and rebuilds the
 * reward children. OnClickCollect opens a RewardPopup and passes it both the entry and the
 * callback.
 */
namespace Pegasus.UX.Popup
{
	using System;
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using Pegasus.Model;
	using TMPro;
	using UnityEngine;

	public class InboxRewardsListItem : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _chatMessage;
		[SerializeField] private TextMeshProUGUI _chatTime;

		[SerializeField] private Transform _rewardsHolder;
		[SerializeField] private GameObject _rewardPrefab;

		private Action _callback;

		public RewardEntry Entry { get; protected set; }

		public void Init(RewardEntry entry, Action callback)
		{
			Entry = entry;
			_callback = callback;

			// Both texts are reset before the message is formatted.
			_chatMessage.text = string.Empty;
			_chatTime.text = string.Empty;

			// The age is Pipeline.Time minus RewardGivenTime in milliseconds. For example, an
			// entry with 3 items reads its source, then "3 items to collect", then the age in
			// yellow brackets, all wrapped in rich-text tags.
			_chatMessage.text = string.Format(
				"<indent=4%><b><color=\"yellow\">{0}</b></color></indent> {1}  <color=\"yellow\">({2})</color>", 
				entry.RewardSource.ToString(), 
				entry.RewardItems.Count + " items to collect",
				UXHelpers.DateTimeAgoChat(new TimeSpan((SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time - entry.RewardGivenTime) * TimeSpan.TicksPerMillisecond)));

			// Existing children are destroyed first so that initialising the row again doesn't
			// stack reward icons. Destroy is deferred to the end of the frame, so the old children
			// are still present while the new ones are added.
			foreach (Transform child in _rewardsHolder)
			{
				Destroy(child.gameObject);
			}

			foreach (var reward in entry.RewardItems)
			{
				var obj = Instantiate(_rewardPrefab, _rewardsHolder);
				obj.GetComponent<RewardItem>().Init(reward);
			}
		}

		public void OnClickCollect()
		{
			SingletonMonoBehaviour<PopupManager>.Instance.Open<RewardPopup>(PopupManager.OpenFlags.Additive, popup =>
			{
				popup.Init(Entry, _callback);
			});
		}
	}
}
