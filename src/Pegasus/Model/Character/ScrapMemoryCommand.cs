/*
 * Removes one memory from a memory inventory, throwing and changing nothing when the memory's
 * reference id is not in that inventory.
 */
using Brivatec.Sdk;
using System;

namespace Pegasus.Model.Character
{
    public class ScrapMemoryCommand : ModelCommand
    {
        public ModelRef<MemoryModel> Memory;
        public ModelRef<MemoryInventoryModel> MemoryInventory;

        public ScrapMemoryCommand() { }

        public ScrapMemoryCommand(MemoryModel memory, MemoryInventoryModel memoryInventory)
        {
            Memory = new ModelRef<MemoryModel>(memory);
            MemoryInventory = new ModelRef<MemoryInventoryModel>(memoryInventory);
        }

        public override void Execute(ModelCommandContext context)
        {
            // Membership and removal both use the same reference id, so the check guards exactly
            // the item that is removed.
            if (!MemoryInventory.Ref.Contains(Memory.RefId))
            {
                throw new Exception("Memory not in inventory");
            }

            MemoryInventory.Ref.RemoveItemByModelRef(Memory.RefId);
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {Memory, MemoryInventory};
        }
    }
}
