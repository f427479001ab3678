/*
 * Buys a gacha item through the gacha model after checking the cashier's funds and the item's
 * cooldown. It holds references to both models so that GetModelRefs can report them.
 */
using Brivatec.Sdk;
using Pegasus;

namespace Pegasus.Model
{
	public class BuyGachaCommand : ModelCommand
	{
		public ModelRef<CashierModel> Cashier;
		public ModelRef<GachaModel> Gacha;
		public Gacha GachaItem;

		public BuyGachaCommand() { }
		public BuyGachaCommand(
			CashierModel cashier,
			GachaModel gacha,
			Gacha gachaItem
		)
		{
			Cashier = new ModelRef<CashierModel> (cashier);
			Gacha = new ModelRef<GachaModel> (gacha);
			GachaItem = gachaItem;
		}

		public override void Execute(ModelCommandContext context)
		{
			// Lacking funds is rejected only when the item never refreshes or is still cooling
			// down; when the cooldown has passed, the purchase goes ahead even without funds.
			if(!Cashier.Ref.CanAfford(GachaItem.CurrencyType, GachaItem.CurrencyAmount))
			{
				if(GachaItem.RefreshTime == (int)Pegasus.Gacha.TimeToRefresh.Never || Gacha.Ref.GetRemainingCooldown(GachaItem, context.Time) > 0)
				{
					throw new System.Exception("Not egough currency");
				}
				
			}

			// A Dust-priced item is also rejected while its cooldown runs, even if it is
			// affordable.
			if(Gacha.Ref.GetRemainingCooldown(GachaItem, context.Time) > 0 && GachaItem.CurrencyType == CurrencyType.Dust)
			{
				throw new System.Exception("Cooldown not ready");
			}

			Gacha.Ref.BuyGacha(context, Cashier.Ref, GachaItem);
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { Cashier, Gacha };
		}
	}
}
