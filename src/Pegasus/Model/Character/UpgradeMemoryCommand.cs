/*
 * Charges the configured price for an attempt to raise one memory by a level, and the attempt can
 * fail. Execute first requires the player to own the memory, either in the memory inventory or in
 * the memory container of some character in the character inventory. The memory must also be below
 * level 10. It then takes the MemoryUpgradeList row for the memory's rarity and current level,
 * checks and takes payment in that row's currency, and rolls the memory's own UpgradeRandom to
 * decide whether Upgrade runs.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Character
{
    public class UpgradeMemoryCommand : ModelCommand
    {
        public ModelRef<MemoryModel> Memory;
        public ModelRef<CashierModel> Cashier;
        public ModelRef<CharacterInventoryModel> CharacterInventory;
        public ModelRef<MemoryInventoryModel> MemoryInventory;

        public UpgradeMemoryCommand()
        {
        }

        public UpgradeMemoryCommand(MemoryModel memory, CashierModel cashier,
            CharacterInventoryModel characterInventory, MemoryInventoryModel memoryInventory)
        {
            Memory = new ModelRef<MemoryModel>(memory);
            Cashier = new ModelRef<CashierModel>(cashier);
            CharacterInventory = new ModelRef<CharacterInventoryModel>(characterInventory);
            MemoryInventory = new ModelRef<MemoryInventoryModel>(memoryInventory);
        }

        public override void Execute(ModelCommandContext context)
        {
            //check if the player in possesion of the memory
            if (!MemoryInventory.Ref.Contains(Memory.Ref) &&
                CharacterInventory.Ref.Inventory.Find(character =>
                    character.MemoryContainer.HasMemory(Memory.Ref)) == null)
            {
                throw new Exception("Player doesn't own the memory");
            }

            //check if memory can be leveled more
            if (Memory.Ref.Level >= 10)
            {
                throw new Exception("Memory already at max level");
            }

            //uses the reader to get the data
            MemoryUpgradeList memoryUpgradeList = context.ContentManager.GetContent<MemoryUpgradeList>("BinaryGed/MemoryUpgradeList");
            // Rows are keyed by rarity and current level together; a rarity 2 memory at level 4
            // uses the row with Rarity 2 and Level 4.
            MemoryUpgrade memoryUpgradeData = memoryUpgradeList.Find(m => m.Rarity == Memory.Ref.Rarity && m.Level == Memory.Ref.Level);

            if (memoryUpgradeData == null)
            {
                throw new Exception($"Memory upgrade definition not found for! MemoryID:{Memory.Ref.Id}, Level:{Memory.Ref.Level}, Rarity{Memory.Ref.Rarity}");
            }

            if (!Cashier.Ref.CanAfford(memoryUpgradeData.CostCurrencyType, memoryUpgradeData.Cost, 0L))
            {
                throw new Exception("Not enough cash for memory upgrade");
            }

            //pay for the upgrade
            Cashier.Ref.Pay(memoryUpgradeData.CostCurrencyType, memoryUpgradeData.Cost, CurrencyTarget.MemoryUpgrade, 0L);

            //see if the upgrade is successfull, if true, performs the upgrade
            if (Memory.Ref.UpgradeRandom.GetRandomInRange(min: 0, max: 100) <= memoryUpgradeData.SuccessPercent)
            {
                // Runs only when the roll from UpgradeRandom over 0 to 100 is at most
                // SuccessPercent; the cost paid above is kept when the roll fails.
                Memory.Ref.Upgrade(context.ContentManager);
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Memory, Cashier, MemoryInventory, CharacterInventory};
        }
    }
}
