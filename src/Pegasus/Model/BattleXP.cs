/*
 * Defines a content row that pairs an enemy level with an XP reward, and a serializable list type
 * that holds such rows.
 */
using Brivatec.Sdk;
using System.Collections.Generic;

namespace Pegasus.Model
{
    public class BattleXP : IGedItem
    {
        public bool Active { get; set; }
        public string Id { get; set; }
        public int EnemyLevel { get; set; }
        public int XPRewarded { get; set; }
    }

    public class BattleXPList : List<BattleXP>, IBrivatecSerializable
    {
        public BattleXPList() {}
        public BattleXPList(List<BattleXP> subject) : base(subject) {}
    }
}
