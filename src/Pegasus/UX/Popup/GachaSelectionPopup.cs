/*
 * Lists gacha products from the shop and runs the reveal sequence for a pull's rewards. Init waits
 * for the shop model to load, refreshes it, and keeps the shop pages whose id contains "gacha" in
 * any case. It then spawns a product view for each product on those pages and reports which ones
 * can be bought. ResolveRewards hides the menu and drives the GachaRevealPopup through one reveal
 * per character, waiting each time for its ReturnToMenu callback. Finally it consumes the reward
 * entries and shows the menu again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Analytics;
using Pegasus.Model.Shop;
using PixelCrushers;
using UnityEngine;

namespace Pegasus.UX.Popup
{
	public class GachaSelectionPopup : PopupBase
	{
		[SerializeField] private Transform _gachaProductsRoot;
		[SerializeField] private Animator  _animator;
		[SerializeField] private ButtonAnalytics _closeButton;

		private readonly int _anmShowMenu = Animator.StringToHash("ShowMenu");
		
		private GachaRevealPopup _revealPopup;
		private string _gachaPageName = "Gacha";
		private List<ShopPageDefinition> _gachaPageDefinitions;
		private List<ButtonAnalytics> _gachaButtons;
		private ShopModel _shopModel;
		private List<RewardEntry> _rewards;
		/// <summary>
		/// Set before each reveal wait and cleared by ReturnToSelection; ShowRewards spins one
		/// frame at a time while it is true.
		/// </summary>
		private bool _wait;
		/// <summary>
		/// Ids of products that could be purchased when the list was last built; it is cleared with
		/// the list, so rebuilds do not accumulate ids.
		/// </summary>
		private List<string> _availableGachas = new List<string>();
		private Coroutine _showRewards;
		public override void OnOpen()
		{
			base.OnOpen();
			_animator.SetBool(_anmShowMenu, true);
			// The listener is added on every open and removed by OnButtonCloseClick, so a popup
			// closed by its own button does not gain duplicate handlers.
			_closeButton.onClick.AddListener(OnButtonCloseClick);
		}

		public void Init(ShopConfig config, GachaRevealPopup revealPopup)
		{
			_revealPopup = revealPopup;
			SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(
				SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.ShopModelDynamic, shopModel =>
				{
				
					SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new RefreshShopCommand(shopModel));
					
					// Case-insensitive substring match, so a page id such as "ShopGachaPage" also
					// qualifies.
					_gachaPageDefinitions = config.ShopPages.FindAll(definition => definition.ShopPageDefinitionId.ToLowerInvariant().Contains(_gachaPageName.ToLowerInvariant()));
					_shopModel = shopModel;
					UpdateGachaList();
					// UI ready is reported only at the end of the frame, once the new product
					// views exist.
					StartCoroutine(WaitForEndOfFrameAndNotifyUIReady());
				});
		}
		

		private IEnumerator WaitForEndOfFrameAndNotifyUIReady()
		{
			yield return new WaitForEndOfFrame();
			SingletonMonoBehaviour<GameManager>.Instance.NotifyUIReady(this);
		}

		/// <summary>
		/// True when id contains any list entry as a substring, ignoring case; an empty list gives
		/// false.
		/// </summary>
		private bool IsInList(string id, List<string> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (id.ToLowerInvariant().Contains(list[i].ToLowerInvariant()))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Destroys the old views first, then flattens the products of every gacha page into one
		/// list in page order. Every product is shown whether or not it can be bought. Availability
		/// only decides whether its id joins the analytics payload, which is joined with ";", so
		/// ids A and B send "A;B".
		/// </summary>
		private void UpdateGachaList()
		{
			ClearGachaList();
			
			//Gather all products
			List<ShopProductDefinition> gachas = new List<ShopProductDefinition>();
			for (int i = 0; i < _gachaPageDefinitions.Count; i++)
			{
				List<ShopProductDefinition> shopProductDefinitions = _gachaPageDefinitions[i].ShopProducts;
				foreach (var product in shopProductDefinitions)
				{
					gachas.Add(product);
				}

			}
			
			
			//Display gacha products
			for (int i = 0; i < gachas.Count; i++)
			{
				var item = _shopModel.GetItemById(gachas[i].ShopProductDefinitionId);
				InstantiateGachaProduct(gachas[i], item);

				//Check if gacha is available to use
				var availability = item.CanPurchase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time, gachas[i],
					SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier);
				if (availability == ItemAvailability.CanPurchase)
				{
					_availableGachas.Add(gachas[i].ShopProductDefinitionId);
				}
			}
			//Send analytics
			SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new CustomAnalyticsCommand(CustomAnalyticsCommand.Keys.Gacha_AvailableGachas, string.Join(";", _availableGachas.ToArray())));
		}

		private void InstantiateGachaProduct(ShopProductDefinition product, ShopItemModel item)
		{
			// The prefab is checked for a GachaProductItemBase before anything is instantiated, so
			// a product without one is logged and left out instead of being spawned without a
			// helper.
			var prefab = AssetHolder<GachaAssetHolder>.Instance[product.PrefabId].GetComponentInChildren<GachaProductItemBase>();
			if (prefab == null)
			{
				Debug.LogWarning($"Could not find prefab for item! Prefab: {product.PrefabId}");
				return;
			}
			var items = Instantiate(AssetHolder<GachaAssetHolder>.Instance[product.PrefabId], _gachaProductsRoot);
			items.transform.localScale = Vector3.one;
			GachaProductItemBase helper =
				items.GetComponentInChildren<GachaProductItemBase>();
			helper.Init(product, item, _shopModel);
		}
		/// <summary>
		/// Steps ShowRewards by hand, yielding one frame per step, then resets the reveal screen,
		/// consumes the rewards and restores the menu. The FTUE check waits until the end of the
		/// frame after the menu bool is set.
		/// </summary>
		public IEnumerator ResolveRewards(List<RewardEntry> rewardEntries)
		{
			_rewards = rewardEntries;
			_animator.SetBool(_anmShowMenu, false);
			IEnumerator showRewards = ShowRewards();
			while (showRewards.MoveNext())
			{
				yield return null;
			}
			
			_revealPopup.ResetScreen();
			ClaimRewards();
			_animator.SetBool(_anmShowMenu, true);
			yield return new WaitForEndOfFrame();
			SingletonMonoBehaviour<GameManager>.Instance.CheckAndDisplayFTUE();
		}

		/// <summary>
		/// Splits the rewards into the highest-rarity character, the other characters, and
		/// non-character items; on ties the earlier character stays best. For example, rarities 2,
		/// 4, 4 give best = the first 4 and others = [2, the second 4]. These are revealed as 2,
		/// then 4, then the best one together with the leftover items. With no character at all,
		/// only the items are shown, with the intro skipped.
		/// </summary>
		public IEnumerator ShowRewards()
		{
			List<Pegasus.Model.RewardItem> characters = new List<Pegasus.Model.RewardItem>();
			Pegasus.Model.RewardItem bestCharacter = null;
			List<Pegasus.Model.RewardItem> leftovers = new List<Pegasus.Model.RewardItem>();
			
			//Get best character
			for (int i = 0; i < _rewards.Count; i++)
			{
				List<Pegasus.Model.RewardItem> rewardItems = _rewards[i].RewardItems;
				for (int j = 0; j < rewardItems.Count; j++)
				{
					var item = rewardItems[j];
					switch (item.RewardType)
					{
						case ItemType.Character:
							
							if (bestCharacter == null)
							{
								bestCharacter = item;
							}
							else if (bestCharacter.CharacterItem.Progression.Rarity < item.CharacterItem.Progression.Rarity)
							{
								characters.Add(bestCharacter);
								bestCharacter = item;
							}
							else
							{
								characters.Add(item);
							}
							
							
							break;
						
						default:
							leftovers.Add(item);
							break;
					}
				}
			}

			if (bestCharacter != null)
			{
				for (int i = 0; i < characters.Count; i++)
				{
					Debug.LogWarning(i);
					_revealPopup.ResetScreen();
					_revealPopup.Init(characters[i].CharacterItem,false, false);
					// Subscribed anew for each reveal; ReturnToSelection unsubscribes itself, so
					// each close ends exactly one wait.
					_revealPopup.ReturnToMenu += ReturnToSelection;

					_wait = true;
					while (_wait)
					{
						yield return null;
					}
				}
				_revealPopup.ResetScreen();
				_revealPopup.Init(bestCharacter.CharacterItem, leftovers.Count > 0 ? leftovers : null,false, false);
				_revealPopup.ReturnToMenu += ReturnToSelection;
				_wait = true;
				while (_wait)
				{
					yield return null;
				}
			}
			else
			{
				_revealPopup.Init(leftovers, true);
				_revealPopup.ReturnToMenu += ReturnToSelection;
				_wait = true;
				while (_wait)
				{
					yield return null;
				}
			}
		}

		/// <summary>
		/// Runs through the reveal popup's ReturnToMenu when it closes, releasing the current wait
		/// in ShowRewards.
		/// </summary>
		public void ReturnToSelection()
		{
			_wait = false;
			_revealPopup.ReturnToMenu -= ReturnToSelection;
		}
		
		/// <summary>
		/// Consumes every entry once and then drops the list, so a second call does nothing.
		/// </summary>
		public void ClaimRewards()
		{
			if (_rewards != null)
			{
				for (int i = 0; i < _rewards.Count; i++)
				{
					SingletonMonoBehaviour<GameManager>.Instance.ConsumeReward(_rewards[i].Id);
				}

				_rewards = null;
			}
		}

		private void ClearGachaList()
		{
			foreach (Transform child in _gachaProductsRoot)
			{
				// Unity's Destroy takes effect at the end of the frame, so the old views are still
				// children until then.
				Destroy(child.gameObject);
			}
			_availableGachas.Clear();
		}

		public void OnButtonCloseClick()
		{
			_closeButton.onClick.RemoveAllListeners();
			ClearGachaList();
			// Closes the reveal popup together with this one.
			PopupManager.Instance.Close<GachaRevealPopup>();
			PopupManager.Instance.Close<GachaSelectionPopup>();
		}
	}
}
