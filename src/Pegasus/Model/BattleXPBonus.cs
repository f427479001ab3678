/*
 * Defines a content row of bonus XP values keyed by difficulty, and its serializable list.
 * FTUEBattlesModel.CompleteCombat finds the row with Difficulty 1 and returns its BonusXPGrind.
 */
using Brivatec.Sdk;
using System.Collections.Generic;

namespace Pegasus.Model
{
    public class BattleXPBonus : IGedItem
    {
        public bool Active { get; set; }
        public string Id { get; set; }
        public int Difficulty { get; set; }
        public int BonusXPCase { get; set; }
        public int BonusXPGrind { get; set; }
        public int BonusXPDD { get; set; }
    }

    public class BattleXPBonusList : List<BattleXPBonus>, IBrivatecSerializable
    {
        public BattleXPBonusList() {}
        public BattleXPBonusList(List<BattleXPBonus> subject) : base(subject) {}
    }
}
