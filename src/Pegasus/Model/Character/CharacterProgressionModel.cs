/*
 * Tracks a character's rarity, level and XP toward the next level, reading per-level XP
 * requirements from a curve table keyed by level and rarity. A negative XPReq marks a level as the
 * cap for its rarity, and AddXp and IsAtMaxLevel both rely on that.
 */
using Brivatec.Sdk;

namespace Pegasus.Model.Character
{
    public class CharacterProgressionModel : Brivatec.Sdk.Model
    {
        public CharacterProgressionModel()
        {
        }

        public int CurrentLevelXP { get; set; }
        public int Rarity { get; set; }
        public int Level { get; set; }

        public void Init(int level, int rarity)
        {
            CurrentLevelXP = 0;
            Rarity = rarity;
            Level = level;
        }

        /// <summary>
        /// Returns the number of levels gained. Example: if level 3 needs 100 and level 4 needs
        /// 150, adding 270 to 0 XP goes 270, then 170 at level 4, then 20 at level 5, and returns
        /// 2. XP left over when the cap is reached stays in CurrentLevelXP.
        /// </summary>
        public int AddXp(int amount, IContentManager contentManager)
        {
            // At the cap nothing is added, so the XP passed in is discarded.
            if (IsAtMaxLevel(contentManager))
            {
                return 0;
            }

            int levelBegin = Level;
            CurrentLevelXP += amount;

            while (CurrentLevelXP >= XpRequiredForLevel(Level, Rarity, contentManager) && !IsAtMaxLevel(contentManager))
            {
                CurrentLevelXP -= XpRequiredForLevel(Level, Rarity, contentManager);
                Level++;
            }

            return Level - levelBegin;
        }

        /// <summary>
        /// Raises rarity and clears XP but keeps the level, so later curve lookups use the new
        /// rarity at the old level.
        /// </summary>
        public void PromoteCharacter()
        {
            CurrentLevelXP = 0;
            Rarity++;
        }

        public int XpRequiredForLevel(int level, int rarity, IContentManager contentManager)
        {
            var targetCharacterLevel = contentManager.GetContent<CharacterCurveList>("BinaryGed/CharacterCurveList");
            CharacterCurve characterCurve = targetCharacterLevel.Find(c => c.Level == level && c.Rarity == rarity);
            return characterCurve.XPReq;
        }

        public int XpRequiredForLevel(IContentManager contentManager)
        {
            var targetCharacterLevel = contentManager.GetContent<CharacterCurveList>("BinaryGed/CharacterCurveList");
            CharacterCurve characterCurve = targetCharacterLevel.Find(c => c.Level == Level && c.Rarity == Rarity);
            return characterCurve.XPReq;
        }

        public bool IsAtMaxLevel(IContentManager contentManager)
        {
            return XpRequiredForLevel(Level, Rarity, contentManager) < 0;
        }

        /// <summary>
        /// Returns the highest Level among the curve rows for the current rarity, or 0 when there
        /// are none.
        /// </summary>
        public int GetMaxLevel(IContentManager contentManager)
        {
            var characterCurves = contentManager.GetContent<CharacterCurveList>("BinaryGed/CharacterCurveList")
                .FindAll(a => a.Rarity == Rarity);
            int maxLevel = 0;
            for (int i = 0; i < characterCurves.Count; i++)
            {
                if (characterCurves[i].Level > maxLevel)
                {
                    maxLevel = characterCurves[i].Level;
                }
            }

            return maxLevel;
        }

        public bool IsAtMaxRarity()
        {
            return Rarity == 5;
        }
    }
}
