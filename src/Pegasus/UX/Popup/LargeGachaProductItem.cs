/*
 * Large gacha product tile whose Init, UpdateVisualization and OnClicked overrides each forward to
 * GachaProductItemBase without adding behaviour.
 */
namespace Pegasus.UX.Popup
{
    using Model.Shop;

    public class LargeGachaProductItem : GachaProductItemBase
    {
        public override void Init(ShopProductDefinition definition, ShopItemModel item,
            ShopModel shopModel)
        {
            base.Init(definition, item, shopModel);
        }

        public override void UpdateVisualization(ItemAvailability availability)
        {
            base.UpdateVisualization(availability);
        }

        public override void OnClicked()
        {
            base.OnClicked();
        }
    }
}
