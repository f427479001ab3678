using Brivatec.Sdk;

namespace Pegasus.Model.Shop
{
    /// <summary>
    /// Brings the shop model in step with ShopConfig: every product gets an item, and an item
    /// whose product has left the config is marked unavailable (its purchase history is kept).
    /// </summary>
    public class RefreshShopCommand : ModelCommand
    {
        public ModelRef<ShopModel> Shop;

        public RefreshShopCommand()
        {
        }

        public RefreshShopCommand(ShopModel shop)
        {
            Shop = new ModelRef<ShopModel>(shop);
        }

        public override void Execute(ModelCommandContext context)
        {
            ShopConfig config = context.ContentManager.GetContent<ShopConfig>("ShopConfig");
            for (int i = 0; i < Shop.Ref.Items.Count; i++)
            {
                Shop.Ref.Items[i].Available = config.GetProductById(Shop.Ref.Items[i].Id) != null;
            }

            for (int p = 0; p < config.ShopPages.Count; p++)
            {
                for (int i = 0; i < config.ShopPages[p].ShopProducts.Count; i++)
                {
                    string productId = config.ShopPages[p].ShopProducts[i].ShopProductDefinitionId;
                    if (Shop.Ref.GetItemById(productId) == null)
                    {
                        ShopItemModel item = context.ModelService.Create<ShopItemModel>();
                        item.Id = productId;
                        item.Available = true;
                        Shop.Ref.Items.Add(item);
                    }
                }
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Shop};
        }
    }
}
