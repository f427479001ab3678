/*
 * Keeps the memories installed on one character in a fixed array indexed by slot type, sized to
 * the number of slot-type names. GetSlotForMemory is the mapping that ChooseMemory and every
 * slot-based lookup or removal pass through. In basic mode the A and B variants of each age fold
 * onto one shared cell; in advanced mode each variant keeps its own cell. GetMemoryStats gathers
 * each installed memory's own stats, counts memories per content tag, and turns every complete
 * group of a tag into set-bonus entries built by GetMemorySetBonusStats. Init must run before the
 * slot methods, because the array is null until then.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.Math;

namespace Pegasus.Model.Character
{
    public class CharacterMemoryContainerModel : Brivatec.Sdk.Model
    {
        /// <summary>
        /// Indexed by (int)MemorySlotType, and a null cell is an empty slot. Because the length is
        /// the count of enum names, this indexing only holds while the enum values run from zero
        /// without gaps.
        /// </summary>
        public MemoryModel[] MemorySlots;

        /// <summary>
        /// Chooses between the six-slot and three-slot layouts; read by GetSlotForMemory and
        /// GetMemorySlotsForCharacter.
        /// </summary>
        public bool AdvancedMemories;

        public CharacterMemoryContainerModel() : base()
        {
        }

        public void Init(bool useAdvancedMemories)
        {
            int amount = Enum.GetNames(typeof(MemorySlotType)).Length;
            MemorySlots = new MemoryModel[amount];
            AdvancedMemories = useAdvancedMemories;
        }

        /// <summary>
        /// Stores the memory in the cell its own Slot maps to and replaces any occupant without
        /// returning it. In basic mode a ChildhoodB memory lands in the Childhood cell, so it
        /// displaces whatever Childhood, ChildhoodA or ChildhoodB memory was there.
        /// </summary>
        public void ChooseMemory(MemoryModel memory)
        {
            MemorySlotType targetSlot = GetSlotForMemory(memory.Slot);
            MemorySlots[(int) targetSlot] = memory;
        }

        /// <summary>
        /// Clears the cell the slot maps to, so in basic mode removing AdolescentA also empties the
        /// shared Adolescent cell.
        /// </summary>
        public void RemoveMemory(MemorySlotType slot)
        {
            slot = GetSlotForMemory(slot);
            MemorySlots[(int) slot] = null;
        }

        /// <summary>
        /// Matches by RefId rather than by reference, so a different object for the same model is
        /// found. Only the first matching cell is cleared, and a memory that is not installed
        /// leaves the array untouched.
        /// </summary>
        public void RemoveMemory(MemoryModel memory)
        {
            for (int i = 0; i < MemorySlots.Length; i++)
            {
                if (MemorySlots[i] != null && MemorySlots[i].RefId == memory.RefId)
                {
                    MemorySlots[i] = null;
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same RefId match as RemoveMemory without changing anything.
        /// </summary>
        internal bool HasMemory(MemoryModel memory)
        {
            for (int i = 0; i < MemorySlots.Length; i++)
            {
                if (MemorySlots[i] != null && MemorySlots[i].RefId == memory.RefId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns null when the mapped cell is empty.
        /// </summary>
        internal MemoryModel GetMemoryInSlot(MemorySlotType slot)
        {
            slot = GetSlotForMemory(slot);
            return MemorySlots[(int) slot];
        }

        /// <summary>
        /// In basic mode the A, B and plain variants of one age share one answer, because they map
        /// to the same cell.
        /// </summary>
        public bool IsSlotAvailableForMemory(MemorySlotType slot)
        {
            slot = GetSlotForMemory(slot);
            return MemorySlots[(int) slot] == null;
        }

        public int GetInstalledMemoryCount()
        {
            int installedCount = 0;

            for (int i = 0; i < MemorySlots.Length; i++)
            {
                if (MemorySlots[i] != null)
                {
                    installedCount++;
                }
            }

            return installedCount;
        }

        /// <summary>
        /// Returns a new list in slot-index order with empty cells skipped, so callers can change
        /// it without touching the array.
        /// </summary>
        public List<MemoryModel> GetAllMemories()
        {
            List<MemoryModel> ret = new List<MemoryModel>();
            for (int i = 0; i < MemorySlots.Length; i++)
            {
                if (MemorySlots[i] != null)
                {
                    ret.Add(MemorySlots[i]);
                }
            }

            return ret;
        }

        /// <summary>
        /// Lists the slot indices a character in the current mode can fill: the six A/B slots in
        /// advanced mode, the three combined slots otherwise.
        /// </summary>
        public int[] GetMemorySlotsForCharacter()
        {
            if (AdvancedMemories)
            {
                return new int[]
                {
                    (int) MemorySlotType.ChildhoodA, (int) MemorySlotType.ChildhoodB,
                    (int) MemorySlotType.AdolescentA, (int) MemorySlotType.AdolescentB,
                    (int) MemorySlotType.RecentA, (int) MemorySlotType.RecentB
                };
            }
            else
            {
                return new int[]
                {
                    (int) MemorySlotType.Childhood, (int) MemorySlotType.Adolescent,
                    (int) MemorySlotType.Recent
                };
            }
        }

        /// <summary>
        /// Slot values outside the nine listed cases pass through unchanged, as does every value in
        /// advanced mode.
        /// </summary>
        public MemorySlotType GetSlotForMemory(MemorySlotType slot)
        {
            if (!AdvancedMemories)
            {
                switch (slot)
                {
                    case MemorySlotType.ChildhoodA:
                    case MemorySlotType.ChildhoodB:
                    case MemorySlotType.Childhood:
                        slot = MemorySlotType.Childhood;
                        break;
                    case MemorySlotType.AdolescentA:
                    case MemorySlotType.AdolescentB:
                    case MemorySlotType.Adolescent:
                        slot = MemorySlotType.Adolescent;
                        break;
                    case MemorySlotType.RecentA:
                    case MemorySlotType.RecentB:
                    case MemorySlotType.Recent:
                        slot = MemorySlotType.Recent;
                        break;
                }
            }

            return slot;
        }

        /// <summary>
        /// Builds one StatList from two parts: each memory's own stats, requested with false as the
        /// second argument, and set bonuses based on how many installed memories share a content
        /// tag.
        /// </summary>
        public StatList GetMemoryStats(IContentManager contentManager)
        {
            StatList list = new StatList();

            List<MemoryModel> memories = GetAllMemories();

            Dictionary<string, int> tagCountDictionary = new Dictionary<string, int>();
            for (int i = 0; i < memories.Count; i++)
            {
                // Each installed memory's content row is looked up by Id only to read its TagId
                // for the tag count.
                MemoriesList memoriesList = contentManager.GetContent<MemoriesList>("BinaryGed/MemoriesList");
                Memories memory = memoriesList.Find(m => m.Id == memories[i].Id);
                if (tagCountDictionary.ContainsKey(memory.TagId))
                {
                    tagCountDictionary[memory.TagId]++;
                }
                else
                {
                    tagCountDictionary.Add(memory.TagId, 1);
                }

                StatList stats = memories[i].GetMemoryStats(contentManager, false);
                list.Add(stats);
            }

            List<string> affectedStats = new List<string>();
            foreach (var tagCount in tagCountDictionary)
            {
                MemoryTagsList memoryTagsList =
                    contentManager.GetContent<MemoryTagsList>("BinaryGed/MemoryTagsList");
                MemoryTags memoryTag = memoryTagsList.Find(m => m.Id == tagCount.Key);
                // Integer division counts only complete sets. With AmountRequiredForBonus 2 and
                // five memories of the tag, bonusCount is 5 / 2 = 2, so the bonus id is queued
                // twice and its entry is added twice. A requirement of zero throws
                // DivideByZeroException.
                int bonusCount = tagCount.Value / memoryTag.AmountRequiredForBonus;
                for (int i = 0; i < bonusCount; i++)
                {
                    affectedStats.Add(memoryTag.SetBonusSkill);
                }
            }

            StatList setBonuses = GetMemorySetBonusStats(contentManager, affectedStats);
            list.Add(setBonuses);

            return list;
        }

        /// <summary>
        /// Turns each queued bonus id into one permanent stat entry. Duplicates in the list give
        /// duplicate entries, so the bonus stacks.
        /// </summary>
        private StatList GetMemorySetBonusStats(IContentManager content, List<string> affectedStats)
        {
            StatList statList = new StatList();

            for (int i = 0; i < affectedStats.Count; i++)
            {
                MemoryStatBonuses stat = null;

                MemoryStatBonusesList toMemoryStatBonuses =
                    content.GetContent<MemoryStatBonusesList>("BinaryGed/MemoryStatBonusesList");
                stat = toMemoryStatBonuses.Find(m => m.Id == affectedStats[i]);

                // Ids with no row in the bonus table are skipped.
                if (stat == null)
                {
                    continue;
                }

                // Enum.Parse throws ArgumentException when StatEffect names no StatName member; a
                // row that parses to None adds nothing.
                StatName name = (StatName) Enum.Parse(typeof(StatName), stat.StatEffect);
                if (name == StatName.None)
                {
                    continue;
                }

                // Any row reached here must be flagged as a set bonus; any other row aborts the
                // whole stat calculation with an exception.
                if (!stat.SetBonus)
                {
                    throw new Exception("Stat that is not marked as set bonus, is tried to use as set bonus!, stat id: " +
                                        stat.Id);
                }

                // Percentage bonuses go into the Multiplier field and flat ones into Value. Both
                // use AddPermanent, so CharacterStats.Unapply skips them.
                StatListEntry entry = new StatListEntry()
                {
                    Name = name,
                    Op = StatOperator.AddPermanent,
                    Field = stat.SetIsPercentage ? StatField.Multiplier : StatField.Value,
                    Value = (FixedPoint) stat.SetBonusAmount
                };
                statList.Entries.Add(entry);
            }

            return statList;
        }

        public override Brivatec.Sdk.Model[] GetModels()
        {
            // Before Init the array is null, so an empty array is returned. After Init the slot
            // array itself is returned, with empty cells included as null.
            return MemorySlots == null ? new Brivatec.Sdk.Model[0] : MemorySlots;
        }
    }
}
