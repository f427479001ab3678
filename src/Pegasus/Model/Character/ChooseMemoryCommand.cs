using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Character
{
    /// <summary>
    /// Fits a memory from the inventory to a character. A memory already in that slot goes back
    /// to the inventory.
    /// </summary>
    public class ChooseMemoryCommand : ModelCommand
    {
        public ModelRef<CharacterModel> Character;
        public ModelRef<MemoryModel> Memory;
        public ModelRef<MemoryInventoryModel> MemoryInventory;

        public ChooseMemoryCommand()
        {
        }

        public ChooseMemoryCommand(CharacterModel character, MemoryModel memory, MemoryInventoryModel memoryInventory)
        {
            Character = new ModelRef<CharacterModel>(character);
            Memory = new ModelRef<MemoryModel>(memory);
            MemoryInventory = new ModelRef<MemoryInventoryModel>(memoryInventory);
        }

        public override void Execute(ModelCommandContext context)
        {
            if (!MemoryInventory.Ref.Contains(Memory.Ref.RefId))
            {
                throw new Exception("Memory not in inventory");
            }

            MemoryModel replaced = Character.Ref.MemoryContainer.GetMemoryInSlot(Memory.Ref.Slot);
            if (replaced != null)
            {
                Character.Ref.MemoryContainer.RemoveMemory(replaced);
                MemoryInventory.Ref.AddItem(replaced);
            }

            MemoryInventory.Ref.RemoveItemByModelRef(Memory.Ref.RefId);
            Character.Ref.ChooseMemory(Memory.Ref);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Character, Memory, MemoryInventory};
        }
    }
}
