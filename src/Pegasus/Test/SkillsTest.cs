/*
 * Checks that each character's skills change something in combat. InitializeTest loads the
 * character list and starts the log file. The test runner then calls RunStep once per character,
 * and RunStep calls RunSingleSkillTest for every skill that has a positive PrimaryTarget. Each
 * skill test builds a six-unit encounter, advances it once, snapshots every unit's stats and skill
 * ids, uses the skill, advances again and counts the differences. Log text gathers in TestLog and
 * FlushStats writes it out before RunStep returns a result.
 */
using System;
using System.Collections.Generic;

using Pegasus.Model;
using Pegasus.Model.Character;

using Brivatec.Sdk;
using QuareTor.Sdk;
using System.IO;
using Pegasus.Model.Combat;

namespace Pegasus.Test
{
	public class SkillsTest : TestBase
	{
		private IContentManager _contentManager = null;
		private CharactersList _characters = null;
		/// <summary>
		/// Log file path. When it is null, nothing is written: neither the header in InitializeTest
		/// nor the appends in FlushStats.
		/// </summary>
		private string filename;
		/// <summary>
		/// Log buffer for one step. FlushStats appends it to the file and empties it, so each step
		/// writes only its own text.
		/// </summary>
		private string TestLog = String.Empty;

		public SkillsTest()
		{
			_testName = "Character skills test";
			RunMode = RunModeType.Both;
		}

		/// <summary>
		/// One step per character, or zero before InitializeTest has loaded the list.
		/// </summary>
		public override int GetSteps()
		{
			return _characters != null ? _characters.Count : 0;
		}

		public override string GetStepName(int stepIndex)
		{
			if (_characters == null)
			{
				return "Not initialzied";
			}
			return _characters[stepIndex].Id;
		}

		/// <summary>
		/// Fails when the list can't be loaded or is empty. On success it overwrites the log file
		/// with a header line, so later FlushStats calls append to a fresh file.
		/// </summary>
		public override bool InitializeTest(IContentManager contentManager, string filename)
		{
			this.filename = filename;
			_contentManager = contentManager;
			_characters = _contentManager.GetContent<CharactersList>("BinaryGed/CharactersList");
			if (_characters == null)
			{
				_lastMessage = "Error loading characters from GED";
				return false;
			}

            if (_characters.Count <= 0)
			{
				_lastMessage = "No characters in GED";
				return false;
			}
			
			if (filename != null) {
				System.IO.File.WriteAllText(filename, "Test characters: " + _characters.Count + "\n");
			}
			
			return true;
		}

        /// <summary>
        /// Tests the character at stepIndex. A skill id missing from SkillsList, or an Error from
        /// RunSingleSkillTest, ends the step at once with Error. Warnings are remembered and
        /// reported only if the remaining skills raise no Error.
        /// </summary>
        public override TestResult RunStep(int stepIndex)
        {
			try {
				string[] gedSkills = _characters[stepIndex].GetSkills();

				TestLog += String.Format("\nCharacter: {0} [{1}]\n", _characters[stepIndex].Id, Pegasus.UX.Localization.Instance.GetCharacterName(_characters[stepIndex].Id));
				bool warning = false;
				// Cleared once per step. RunSingleSkillTest appends one line for each skill
				// without effect, so several warnings end up together in the returned message.
				_lastMessage = String.Empty;
				for (int i = 0; i < gedSkills.Length; ++i) {
					SkillsList skillsList = _contentManager.GetContent<SkillsList>("BinaryGed/SkillsList");
					Skills skill = skillsList.Find(g => g.Id == gedSkills[i]);
					if (skill == null) {
						FlushStats();
						return new TestResult(TestResult.ResultType.Error, "Skill not found: " + gedSkills[i]);
					}
					
					// Skills whose PrimaryTarget is zero or negative are skipped and count as
					// neither warning nor error.
					if (skill.PrimaryTarget > 0) {
						// tested
						TestResult.ResultType tr = RunSingleSkillTest(_characters[stepIndex].Id, i, filename);
						if (tr == TestResult.ResultType.Error) {
							FlushStats();
							return new TestResult(tr, _lastMessage);
						}
						if (tr == TestResult.ResultType.Warning) {
							warning = true;
						}
					}
				}
				
				// Every normal return path flushes the log first, so the step's text reaches the
				// file before the result is returned.
				FlushStats();
				return new TestResult(warning ? TestResult.ResultType.Warning : TestResult.ResultType.Ok, _lastMessage);
			}
			catch(Exception e)
			{
				throw e;
			}
        }

		/// <summary>
		/// Uses the skill at index skill of the given character in a fresh combat. It returns Ok
		/// when anything changed, Warning when nothing changed, and Error when the skill is absent
		/// or using it throws. The file parameter is not read; logging goes through TestLog.
		/// </summary>
		public TestResult.ResultType RunSingleSkillTest(string character, int skill, string file)
		{
			var characterData = _contentManager.GetContent<CharactersList>("BinaryGed/CharactersList").Find(a => a.Id == character);

			if (characterData.Skills.Length <= 0 || String.IsNullOrEmpty(characterData.GetSkills()[skill])) {
				TestLog += String.Format("\tSkill {0} not available!\n", skill);
				_lastMessage = String.Format("Skill (index {0}) not available.", skill);
				return TestResult.ResultType.Error;
			}

			TestLog += String.Format("\tSkill: {0} [{1}]\n", characterData.GetSkills()[skill], Pegasus.UX.Localization.Instance.GetSkillName(characterData.GetSkills()[skill]));
			string charId = character;

			CombatModel combatModel = new CombatModel();
            CombatModel.Encounter encounter = new CombatModel.Encounter();
            // The seed is fixed, so each run starts from the same random state.
            encounter.RandomSeed = 0;
			CombatModel.EnemyWave wave = new CombatModel.EnemyWave();

			int characterClassId = characterData.ClassId;
			// Builds six units: indices 0-2 join the player side and 3-5 form the single enemy
			// wave. Only index 1 carries the real character id; the others get dummy stats for the
			// same class.
			for (int i = 0; i < 6; ++i) {
				var charM = new CharacterModel();
				var statsModel = new CharacterStatsModel();
				var progression = new CharacterProgressionModel();
				var memory = new CharacterMemoryContainerModel();
				charM.Id = null;
				charM.Progression = progression;
				charM.Progression.Init(1, 1);
				charM.MemoryContainer = memory;
				charM.MemoryContainer.Init(true);
                charM.StatsModel = statsModel;
                charM.StatsModel.Stats = new CharacterStats(_contentManager);

				// add only the given character as "real"
				if (i == 1) {
					charM.Id = charId;
                    charM.StatsModel.UpdateStats(1, 1, charM.Id, _contentManager, charM.MemoryContainer);
                    // Energy is set from MaxEnergy and health to half of MaxHealth, so both
                    // healing and damage show up as a changed value.
                    charM.StatsModel.Stats.InitialEnergy.Value = (int)charM.StatsModel.Stats[StatName.Energy].FinalValue;
                    charM.StatsModel.Stats.Energy.Value = (int)charM.StatsModel.Stats[StatName.MaxEnergy].FinalValue;
                    charM.StatsModel.Stats.Health.Value = charM.StatsModel.Stats[StatName.MaxHealth].Value / 2;
				}
				else {
					charM.StatsModel.UpdateDummyStats(1, 1, charM.Id, _contentManager, charM.MemoryContainer, characterClassId);
				}
				
				if (i < 3) {
					encounter.PlayerCharacters.Add(charM);
				}
				else {
                    wave.EnemyCharacters.Add(charM);
				}
			}

			encounter.EnemyWaves.Add(wave);

			// start the encounter
			combatModel.StartEncounter(encounter, null);

			// advance once without anything to let status effects take effect (burning etc.);
			// the pre-stats are stored after it, so only the skill's own changes are counted
			combatModel.AdvanceCombat(null, null);

			// store pre-stats
			List<CharacterStats> preStats = new List<CharacterStats>();
			// Stats and skill ids are stored by position in Units, and the comparison below pairs
			// pre and post data by that same index.
			List<int[]> preSkills = new List<int[]>();
			for (int i = 0; i < combatModel.Units.Count; ++i) {
				var stats = new CharacterStats();
				// The snapshot is a separate object filled by CopyFrom, because newStat later
				// reads the live Units[i].Stats.
				stats.CopyFrom(combatModel.Units[i].Stats);
				preStats.Add(stats);

				var cSkills = new int[combatModel.Units[i].Skills.Count];
				for (int j = 0; j < combatModel.Units[i].Skills.Count; ++j) {
					cSkills[j] = combatModel.Units[i].Skills[j].Id;
				}
				preSkills.Add(cSkills);
			}

			var skillGed = _contentManager.GetContent<SkillsList>("BinaryGed/SkillsList").Find(i => i.Id == characterData.GetSkills()[skill]);
			// Target defaults to 4. Bit 0x1 in PrimaryTarget selects 1, and bit 0x4 selects 0;
			// that check comes second, so it wins. Example: PrimaryTarget 5 has both bits set and
			// gives target 0.
			int target = 4;
			if ((skillGed.PrimaryTarget & 0x1) != 0) {
				target = 1;
			}
			if ((skillGed.PrimaryTarget & 0x4) != 0) {
				target = 0;
			}
			int selSkill = skill;
			UnityEngine.Debug.Log("Using skill " + selSkill + " to target " + target);

			// advance with given skill
			try {
				// The skill is given by its index in the character's skill array, not by its id.
				combatModel.PerformPlayerSkill(target, selSkill);
				combatModel.AdvanceCombat(null, null);
			}
			catch(Exception e) {
				UnityEngine.Debug.LogWarning("Got exception " + e.ToString());
				_lastMessage = String.Format("Exception: {0}\n{1}", e.Message, e.StackTrace);
				// An exception is reported as Error, with its message and stack trace, instead of
				// propagating to RunStep.
				return TestResult.ResultType.Error;
			}
			
			// check for effect
			int flags = 0;
			for (int i = 0; i < combatModel.Units.Count; ++i) {
                TestLog += "\t\tUnit: " + i + "\n";
				CharacterStats preStat = preStats[i];
				CharacterStats newStat = combatModel.Units[i].Stats;
				
				if (preStat.CharacterId != newStat.CharacterId) {
					flags++;
                    TestLog += "\t\t\t: CharacterId " + preStat.CharacterId + " -> " + newStat.CharacterId + "\n";
				}
				if (preStat.LastSkillId != newStat.LastSkillId) {
					flags++;
                    TestLog += "\t\t\t: LastSkillId " + preStat.LastSkillId + " -> " + newStat.LastSkillId + "\n";
				}

				// Checks stat indices 1 through 55 cast to StatName, skipping 39, and compares
				// Value, Multiplier, Bonus, MinValue and MaxValue. Each difference adds one to
				// flags and writes one log line.
				for (int j = 1; j < 56; ++j) {
					if (j == 39) {
						continue;
					}

					if (preStat[(StatName)j].Value != newStat[(StatName)j].Value) {
						flags++;
                        TestLog += "\t\t\t: Stat[" + (StatName)j + "].Value " + preStat[(StatName)j].Value + " -> " + newStat[(StatName)j].Value + "\n";
					}
					if (preStat[(StatName)j].Multiplier != newStat[(StatName)j].Multiplier) {
						flags++;
                        TestLog += "\t\t\t: Stat[" + (StatName)j + "].Multiplier " + preStat[(StatName)j].Multiplier + " -> " + newStat[(StatName)j].Multiplier + "\n";
					}
					if (preStat[(StatName)j].Bonus != newStat[(StatName)j].Bonus) {
						flags++;
                        TestLog += "\t\t\t: Stat[" + (StatName)j + "].Bonus " + preStat[(StatName)j].Bonus + " -> " + newStat[(StatName)j].Bonus + "\n";
					}
					if (preStat[(StatName)j].MinValue != newStat[(StatName)j].MinValue) {
						flags++;
                        TestLog += "\t\t\t: Stat[" + (StatName)j + "].MinValue " + preStat[(StatName)j].MinValue + " -> " + newStat[(StatName)j].MinValue + "\n";
					}
					if (preStat[(StatName)j].MaxValue != newStat[(StatName)j].MaxValue) {
						flags++;
                        TestLog += "\t\t\t: Stat[" + (StatName)j + "].MaxValue " + preStat[(StatName)j].MaxValue + " -> " + newStat[(StatName)j].MaxValue + "\n";
					}
				}

				// get skills
				int[] postSkills = new int[combatModel.Units[i].Skills.Count];
				for (int j = 0; j < combatModel.Units[i].Skills.Count; ++j) {
					postSkills[j] = combatModel.Units[i].Skills[j].Id;
				}

				// compare
				int[] pkS = preSkills[i];
				int[] posS = postSkills;
				// Compares the skill lists position by position over the longer length, with -1
				// standing for a missing slot. Example: pre [5, 7] and post [5] differ at index 1
				// as 7 -> -1, which adds one flag.
				for (int j = 0; j < UnityEngine.Mathf.Max(posS.Length, pkS.Length); ++j) {
					int valPkS = j < pkS.Length ? pkS[j] : -1;
					int valPosS = j < posS.Length ? posS[j] : -1;
					if (valPkS != valPosS) {
						flags++;
                        TestLog += "\t\t\t: Skill[" + j + "] " + valPkS + " -> " + valPosS + "\n";
					}
				}
			}

			// Nothing changed on any unit, so the skill is reported as having no effect.
			if (flags == 0)
			{
				_lastMessage += "Skill " + characterData.GetSkills()[skill] + " does not have any effect.\n";
				return TestResult.ResultType.Warning;
			}

			return TestResult.ResultType.Ok;
		}

		/// <summary>
		/// Writes TestLog to the file when a path is set, and always empties the buffer.
		/// </summary>
		private void FlushStats()
		{
			if (filename != null) {
				System.IO.File.AppendAllText(filename, TestLog);
			}
			TestLog = String.Empty;
		}
    }
}
