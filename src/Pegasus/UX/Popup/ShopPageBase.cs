/*
 * Builds a shop page by laying out product items on a grid once the shop model has loaded. Init
 * subscribes to the game manager's model loading, and the callback stores the model, then creates
 * one prefab instance per product definition, initializes it with its shop item and the model, and
 * sizes and positions it in grid-cell units.
 */
using System.Collections.Generic;
using QuareTor.Sdk.Core;
using UnityEngine;
using Pegasus.Model.Shop;

namespace Pegasus.UX.Popup
{
    public class ShopPageBase : MonoBehaviour
    {
        [SerializeField] private Transform _shopProductsRoot;

        private ShopModel _shopModel;

        private List<ShopProductItemBase> _shopProducts = new List<ShopProductItemBase>();

        public void Init(ShopPageDefinition definition, Vector2 gridCellSize)
        {
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading
                (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.ShopModelDynamic, delegate (ShopModel model)
                {
                    // Must be assigned before UpdateOffersOnShopPage, which looks up each item
                    // through it.
                    _shopModel = model;
                    UpdateOffersOnShopPage(definition, gridCellSize);
                });
        }

        private void UpdateOffersOnShopPage(ShopPageDefinition pageDefinition, Vector2 gridCellSize)
        {
            List<ShopProductDefinition> offerIdsToShow = pageDefinition.ShopProducts;
            for (int i = 0; i < offerIdsToShow.Count; i++)
            {
                ShopProductItemBase shopProduct =
                    Instantiate(AssetHolder<ShopAssetHolder>.Instance[offerIdsToShow[i].PrefabId])
                        .GetComponent<ShopProductItemBase>();
                shopProduct.Init(offerIdsToShow[i], _shopModel.GetItemById(offerIdsToShow[i].ShopProductDefinitionId), _shopModel);
                shopProduct.transform.SetParent(_shopProductsRoot);
                // SetParent keeps world scale by default, so scale is reset; then with cell
                // (100,80), SizeX 2, SizeY 1, PositionX 1, PositionY 3 the item gets size (200,80)
                // at position (100,240).
                shopProduct.transform.localScale = Vector3.one;
                (shopProduct.transform as RectTransform).sizeDelta = new Vector2(gridCellSize.x * offerIdsToShow[i].SizeX, gridCellSize.y * offerIdsToShow[i].SizeY);
                (shopProduct.transform as RectTransform).anchoredPosition3D = new Vector3(gridCellSize.x * offerIdsToShow[i].PositionX, gridCellSize.y * offerIdsToShow[i].PositionY);
                _shopProducts.Add(shopProduct);
            }
        }

        internal void SetActive(bool active)
        {
            gameObject.SetActive(active);
        }
    }
}
