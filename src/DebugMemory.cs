/*
 * Plain field container for a memory entry's id, name, rarities, level and slot.
 */
using Pegasus.Model.Character;

public class DebugMemory {
  public string Id;
  public string Name;
  public int Rarity;
  public int Level;
  public int[] Rarities;
  public MemorySlotType Slot;
}
