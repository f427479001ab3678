/*
 * Holds the player's characters, formats them as a multi-line listing, and checks whether a
 * character is already held.
 */
using System.Text;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model.Character
{
    public class CharacterInventoryModel : InventoryModel<CharacterModel>, IAnalyzable
    {
        public CharacterInventoryModel(){}

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("CharacterInventory: ");
            for (int i = 0; i < Inventory.Count; i++)
            {
                sb.AppendLine(Inventory[i].ToString());
            }
            sb.AppendLine("CharacterInventoryEnd");
            return sb.ToString();
        }

        /// <summary>
        /// True when another held character has this id at the given rarity or higher. A refId of 0
        /// counts every match; otherwise the character with that RefId is skipped, so it does not
        /// count as its own duplicate.
        /// </summary>
        public bool HasDuplicate(string id, int rarity, long refId = 0)
        {
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (Inventory[i].Id == id && Inventory[i].Progression.Rarity >= rarity)
                {
                    if (refId == 0 || Inventory[i].RefId != refId)
                    {                        
                        return true;
                    }
                }
            }
            return false;
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new CharacterInventoryModelAnalytics(this);
        }
    }
}
