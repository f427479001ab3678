/*
 * Builds a tabbed shop from a ShopConfig. Init waits for the shop model, refreshes it with a
 * command, keeps the config pages whose id contains no excluded id, and rebuilds the UI.
 * Rebuilding destroys the old pages and buttons, sorts the kept definitions by order number and
 * creates one page prefab and one tab button per definition. It then opens the first page. Each
 * button opens the page at its own index and carries analytics fields that list that page's
 * products.
 */
using QuareTor.Sdk.Utils;
using Pegasus.Model.Shop;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    public class ShopPopup : QuareTor.Sdk.UX.Popup.PopupBase
    {
        /// <summary>
        /// Inspector list of id fragments; a page is dropped when its id contains any of them,
        /// ignoring case.
        /// </summary>
        [SerializeField]
        private List<string> _excludeIds = new List<string>();
        private List<ShopPageDefinition> _shopPageDefinitions;

        [SerializeField]
        private Vector2 _gridCellSize;
        [SerializeField]
        private Transform _shopPageParent;
        [SerializeField]
        private Transform _shopPageButtonsRoot;

        /// <summary>
        /// Pages and their buttons are added in the same order, so index i refers to the same
        /// definition in both lists.
        /// </summary>
        private List<ShopPageBase> _shopPages = new List<ShopPageBase>();
        private List<ButtonAnalytics> _shopPageButtons = new List<ButtonAnalytics>();

        public void Init(ShopConfig config)
        {
            QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.ShopModelDynamic, (model) =>
            {
                QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new RefreshShopCommand(model));
                _shopPageDefinitions = config.ShopPages.FindAll(definition => !IsInList(definition.ShopPageDefinitionId, _excludeIds));
                UpdateShopPages();
                // Sends analytics for the first tab, the one OpenShopPage(0) showed; this expects
                // at least one page to remain after filtering.
                _shopPageButtons[0].SendButtonAnalytics();
            });
        }

        private bool IsInList(string id, List<string> list)
        {
            // Substring match, not equality: excluding "sale" drops "Summer_Sale" as well as
            // "Sale".
            for (int i = 0; i < list.Count; ++i)
                if (id.ToLowerInvariant().Contains(list[i].ToLowerInvariant()))
                    return true;
            return false;
        }

        private void UpdateShopPages()
        {
            ClearShopPages();
            // Ascending by OrderNumber, e.g. pages ordered 3, 1, 2 become 1, 2, 3; the loop index
            // below follows that order.
            _shopPageDefinitions.Sort((ShopPageDefinition a, ShopPageDefinition b) =>
            {
                return a.OrderNumber - b.OrderNumber;
            });
            for (int i = 0; i < _shopPageDefinitions.Count; ++i)
            {
                InitializeShopPage(_shopPageDefinitions[i], _gridCellSize, i);
            }

            OpenShopPage(0);
        }

        private void OpenShopPage(int index)
        {
            for (int i = 0; i < _shopPages.Count; ++i)
            {
                // Only the page at index is active; an index outside the range deactivates every
                // page.
                _shopPages[i].SetActive(i == index);
            }
        }

        private void InitializeShopPage(ShopPageDefinition definition, Vector2 gridCellSize, int index)
        {
            ShopPageBase shopPage = Instantiate(QuareTor.Sdk.Core.AssetHolder<ShopAssetHolder>.Instance[definition.PrefabId]).GetComponent<ShopPageBase>();
            // After parenting, the page's position and size delta are zeroed and its scale set to
            // one, so the prefab's own offsets do not carry over.
            shopPage.transform.SetParent(_shopPageParent);
            (shopPage.transform as RectTransform).anchoredPosition3D = Vector3.zero;
            (shopPage.transform as RectTransform).sizeDelta = Vector2.zero;
            shopPage.transform.localScale = Vector3.one;
            shopPage.Init(definition, gridCellSize);
            _shopPages.Add(shopPage);

            ButtonAnalytics button = Instantiate(QuareTor.Sdk.Core.AssetHolder<ShopAssetHolder>.Instance["Page_Button"], _shopPageButtonsRoot, true).GetComponentInChildren<ButtonAnalytics>();
            button.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = definition.ShopPageDefinitionId;
            AddShopAnalyticsToButton(definition, button);
            button.transform.localScale = Vector3.one;
            (button.transform as RectTransform).localPosition = Vector3.zero;

            // index is this method's own parameter, so each listener keeps the index of its own
            // page.
            button.onClick.AddListener(() => { OpenShopPage(index); });
            _shopPageButtons.Add(button);

        }

        private void AddShopAnalyticsToButton(ShopPageDefinition definition, ButtonAnalytics button)
        {
            // Product and prefab ids are joined with ";" and no trailing separator: products A and
            // B give "A;B", one product gives "A", none gives an empty string.
            button.AdditionalFields["PopupContents_Shop_PageId"] = definition.ShopPageDefinitionId;
            string productIds = string.Empty;
            string prefabIds = string.Empty;
            for (int i = 0; i < definition.ShopProducts.Count; ++i)
            {
                productIds += definition.ShopProducts[i].ShopProductDefinitionId;
                prefabIds += definition.ShopProducts[i].PrefabId;

                if (i < definition.ShopProducts.Count - 1)
                {
                    productIds += ";";
                    prefabIds += ";";
                }
            }
            button.AdditionalFields["PopupContents_Shop_ProductIds"] = productIds;
            button.AdditionalFields["PopupContents_Shop_PrefabIds"] = prefabIds;
        }

        private void ClearShopPages()
        {
            for (int i = 0; i < _shopPages.Count; ++i)
                Destroy(_shopPages[i].gameObject);
            _shopPages.Clear();
            for (int i = 0; i < _shopPageButtons.Count; ++i)
                Destroy(_shopPageButtons[i].gameObject);
            _shopPageButtons.Clear();
        }

        public void OnButtonCloseClick()
        {
            QuareTor.Sdk.Core.SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Close<ShopPopup>();
            // Closing the shop opens the street HUD in its place.
            QuareTor.Sdk.Core.SingletonMonoBehaviour<QuareTor.Sdk.UX.Popup.PopupManager>.Instance.Open<StreetHUD>(QuareTor.Sdk.UX.Popup.PopupManager.OpenFlags.Additive);
        }
    }
}
