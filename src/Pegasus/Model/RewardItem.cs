using System;
using Pegasus.Model.Character;

namespace Pegasus.Model
{
    /// <summary>
    /// One item of a reward entry. RewardId names the content row (or the CurrencyType for a
    /// currency); the item object matching RewardType is filled when the reward is made and handed
    /// to its inventory when the reward is consumed.
    /// </summary>
    [Serializable]
    public class RewardItem
    {
        public ItemType RewardType;
        public string RewardId;
        public int RewardAmount;
        public CurrencySource CurrencySource;
        public bool IsConsumed;

        public CharacterModel CharacterItem;
        public XpItemModel XpItemItem;
        public MemoryModel MemoryItem;
        public EvolutionMaterialModel EvolutionItem;
    }
}
