/*
 * Spends cash to upgrade a character by using up a set of xp items from the player's xp inventory.
 * Execute checks every listed item reference and adds up each item's UpgradeCost from the
 * XpItemsList content. It then charges that total through the cashier, passes the resolved items
 * to the character's UpgradeCharacter, and removes those items from the inventory. Every check
 * throws before payment, so a rejected command pays nothing and removes nothing.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.Character
{
    public class UpgradeCharacterCommand : ModelCommand
    {
        /// <summary>
        /// Inventory ref ids of the xp items to use up; the list must have at least one entry and
        /// no repeated id.
        /// </summary>
        public List<long> XpItemRefs;
        public ModelRef<CharacterModel> CharacterModel;
        public ModelRef<XpItemInventoryModel> XpInventory;
        public ModelRef<CashierModel> CashierModel;

        public UpgradeCharacterCommand()
        {
        }

        public UpgradeCharacterCommand(List<long> xpItemRefs, CharacterModel characterModel,
            XpItemInventoryModel xpInventory, CashierModel cashierModel)
        {
            XpItemRefs = xpItemRefs;
            this.CharacterModel = new ModelRef<CharacterModel>(characterModel);
            XpInventory = new ModelRef<XpItemInventoryModel>(xpInventory);
            this.CashierModel = new ModelRef<CashierModel>(cashierModel);
        }

        public override void Execute(ModelCommandContext context)
        {
            if (XpItemRefs.Count < 1)
            {
                throw new Exception("Need at least one xp item to upgrade character");
            }

            int price = 0;
            List<XpItemModel> xpItemsList = new List<XpItemModel>();
            for (int i = 0; i < XpItemRefs.Count; i++)
            {
                // IndexOf returns the first position of an id, so a different index means the id
                // appeared earlier; for refs [5, 7, 5] the loop throws at i = 2 because IndexOf(5)
                // is 0.
                if (XpItemRefs.IndexOf(XpItemRefs[i]) != i)
                {
                    throw new Exception("XpItem listed more than once");
                }

                if (!XpInventory.Ref.Contains(XpItemRefs[i]))
                {
                    throw new Exception("XpItem not in inventory");
                }

                XpItemModel xpItemModel = XpInventory.Ref.GetItemByModelRef(XpItemRefs[i]);
                xpItemsList.Add(xpItemModel);
                
                XpItemsList xpItemList = context.ContentManager.GetContent<XpItemsList>("BinaryGed/XpItemsList");
                
                // Matches the inventory item's Id against the content rows; for items costing 30
                // and 20 the price reaches 50.
                XpItems xpItem = xpItemList.Find(a => a.Id == xpItemModel.Id);
                
                price += xpItem.UpgradeCost;
            }

            // Affordability is checked against the full summed price, so no partial payment
            // happens for a subset of the items.
            if (!CashierModel.Ref.CanAfford(CurrencyType.Cash, price, 0L))
            {
                throw new Exception("Cannot afford character upgrade!");
            }

            CashierModel.Ref.Pay(CurrencyType.Cash, price, CurrencyTarget.CharacterUpgrade, 0L);

            CharacterModel.Ref.UpgradeCharacter(xpItemsList, CharacterModel.Ref.GetAlignment(context.ContentManager),context.ContentManager);
            // Items are removed only after UpgradeCharacter has received them, and each removal
            // uses the RefId of a resolved item model.
            for (int i = 0; i < xpItemsList.Count; i++)
            {
                XpInventory.Ref.RemoveItemByModelRef(xpItemsList[i].RefId);
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {CharacterModel, XpInventory, CashierModel};
        }
    }
}
