/*
 * Debug popup that consumes every reward entry in the cashier that is available to the player and
 * not yet consumed. Both start paths, whichever one _pullAll selects, run the same ConsumeRewards
 * coroutine. Update rewrites the three labels from the serialized settings every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Shop;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
	public class GachaSimulatorPopup : PopupBase
	{
		//Max Character Team Size
		private const int MAX_TEAM_SIZE = 4;
		//Array of gacha box Id's that pull will be tested on
		[SerializeField]
		private List<string> _boxId;

		//Number of pulls done for each item in _boxId
		[SerializeField]
		private int _numberOfPullsIntoBox;

		//Total pulls done accross all boxes
		[SerializeField]
		private int _numberOfPulls;
		
		[SerializeField]
		private int _rarityOverride;

		[SerializeField]
		private TextMeshProUGUI _numberOfPullsText;

		[SerializeField]
		private TextMeshProUGUI _numberOfPullsIntoBoxText;
		
		[SerializeField]
		private TextMeshProUGUI _boxIdText;

		[SerializeField]
		private bool _pullAll;

		
		
		public void Close()
		{
			PopupManager.Instance.Close<GachaSimulatorPopup>();
		}

		public void OnStartClicked()
		{
			if (_pullAll)
			{
				StartCoroutine(PullAllGachas());
			}
			else
			{
				StartCoroutine(PullSpecifiedGachas());
			}
		}

		private IEnumerator PullSpecifiedGachas()
		{
			yield return ConsumeRewards();
		}

		private void Update()
		{
			_numberOfPullsIntoBoxText.text = "Pulls ber box: " + _numberOfPullsIntoBox;
			_numberOfPullsText.text = "Pulls: " + _numberOfPulls;
			_boxIdText.text = "Box: " + _boxId;
		}

		private IEnumerator PullAllGachas()
		{
			yield return ConsumeRewards();
		}

		/// <summary>
		/// The entry count is read once, at the start. Among eligible entries, index 0, every
		/// multiple of 50 and the last index log progress and yield a frame before being consumed;
		/// with 120 entries that means indices 0, 50, 100 and 119. Ineligible entries are skipped
		/// without logging, even at those indices.
		/// </summary>
		private IEnumerator ConsumeRewards()
		{
			int totalRewards = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.RewardEntries.Count;
			for (int i = 0; i < totalRewards; i++)
			{
				if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.RewardEntries[i].AvailableToPlayer &&
				    !SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.RewardEntries[i].IsConsumed)
				{
					if (i % 50 == 0 || i + 1 == totalRewards)
					{
						Debug.Log("Consuming reward " +
						          SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier
							          .RewardEntries[i]
							          .Id + "/" + totalRewards);
						yield return null;
					}
					SingletonMonoBehaviour<GameManager>.Instance.ConsumeReward(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.RewardEntries[i].Id);
				}
			}
			Debug.Log("Rewards Consumed!");
		}
	}
}
