using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// Takes a memory off a character and back into the inventory, paying the
    /// MemoryRemovalCostsList cost for its level and rarity.
    /// </summary>
    public class RemoveMemoryCommand : ModelCommand
    {
        public ModelRef<MemoryModel> Memory;
        public ModelRef<CharacterModel> Character;
        public ModelRef<MemoryInventoryModel> MemoryInventory;
        public ModelRef<CashierModel> Cashier;

        public RemoveMemoryCommand()
        {
        }

        public RemoveMemoryCommand(MemoryModel memory, CharacterModel character, MemoryInventoryModel memoryInventory,
            CashierModel cashier)
        {
            Memory = new ModelRef<MemoryModel>(memory);
            Character = new ModelRef<CharacterModel>(character);
            MemoryInventory = new ModelRef<MemoryInventoryModel>(memoryInventory);
            Cashier = new ModelRef<CashierModel>(cashier);
        }

        public override void Execute(ModelCommandContext context)
        {
            if (!Character.Ref.MemoryContainer.HasMemory(Memory.Ref))
            {
                throw new Exception("Character doesn't have the memory");
            }

            MemoryRemovalCosts cost = context.ContentManager
                .GetContent<MemoryRemovalCostsList>("BinaryGed/MemoryRemovalCostsList")
                .Find(c => c.Level == Memory.Ref.Level && c.Rarity == Memory.Ref.Rarity);
            if (cost == null)
            {
                throw new Exception($"Memory removal cost not found! Level:{Memory.Ref.Level}, Rarity:{Memory.Ref.Rarity}");
            }

            if (!Cashier.Ref.CanAfford(cost.CurrencyType, cost.CurrencyCost, context.Time))
            {
                throw new Exception("Not enough currency for memory removal");
            }

            Cashier.Ref.Pay(cost.CurrencyType, cost.CurrencyCost, CurrencyTarget.MemoryRemoval, context.Time);
            Character.Ref.MemoryContainer.RemoveMemory(Memory.Ref);
            MemoryInventory.Ref.AddItem(Memory.Ref);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Memory, Character, MemoryInventory, Cashier};
        }
    }
}
