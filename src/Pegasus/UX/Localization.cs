/*
 * Turns game identifiers into localization keys and resolves them to display text through the
 * QuareTor SDK localization singleton. Most getters join a fixed prefix, an id and a suffix into a
 * key, then call GetText on the lazily created Instance, which passes the key on to the SDK.
 * GetSkillDescription fills numbered placeholders with values from the skill effect content and
 * keeps the results in _cachedEntries. That cache is emptied when the SDK reports a language
 * change, and the change is then passed on through this class's own event. The gacha and shop
 * helpers walk box definitions and content lists, adding one line per item.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using Brivatec.Sdk;
using QuareTor.Sdk.UX.Globalization;
using QuareTor.Sdk.Core;
using Pegasus.Model.Character;
using Pegasus.Model;
using Pegasus.Model.Shop;
using Pegasus.Model.Guilds;
using Brivatec.Sdk.Math;
using UnityEngine;

namespace Pegasus.UX
{
	/// <summary>
	/// Instance of the localization manager to provide wirtual live localization in Unity.
	/// </summary>
	public class Localization
	{

		/// <summary>
		/// Set on first access to Instance. Because the constructor subscribes to the SDK event,
		/// each construction adds one more subscription.
		/// </summary>
		private static Localization s_instance = null;

		/// <summary>
		/// Used only by GetDescriptionOfShopProduct. That method clears it at the start of each
		/// call, and ToString hands back a separate string, so earlier results never appear in
		/// later ones.
		/// </summary>
		private StringBuilder _stringBuilder = new StringBuilder();

		/// <summary>
		/// Maps a skill description key to its finished text. Only GetSkillDescription reads or
		/// writes it, and OnLocalizationLanguageChangedCallback clears it.
		/// </summary>
		private Dictionary<string, string> _cachedEntries = new Dictionary<string, string>();

		/// <summary>
		/// Private, so the only instance comes from the Instance property.
		/// </summary>
		private Localization()
		{
			// A language's texts arrive after ChangeLanguage returns, so labels are told again once
			// they are in use.
			QuareTor.Sdk.UX.Globalization.Localization.Instance.OnLanguageChanged += OnLocalizationLanguageChangedCallback;
		}

		/// <summary>
		/// Member names become key suffixes through ToString().ToUpper(); for example HealOverTime
		/// gives LOC_DAMAGE_NAME_HEALOVERTIME. Renaming a member changes the key it looks up.
		/// </summary>
		[Serializable]
		public enum DamageName
		{
			DamageOverTime = 0,
			HealOverTime = 1,
			PhysicalDamageOverTime = 2,
			MentalDamageOverTime = 3
		}

		/// <summary>
		/// Upper-cases with the current culture, so "en" gives LOC_UI_LANGUAGE_EN. A null language
		/// throws before any lookup.
		/// </summary>
		public string GetLanguageName(string language)
		{
			string entryId = "LOC_UI_LANGUAGE_" + language.ToUpper();
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// The id is inserted as given with no case change, so the caller's casing must match the
		/// key table.
		/// </summary>
		public string GetGachaName(string id)
		{
			string entryId = "LOC_GACHA_" + id + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// The enum name is upper-cased invariantly, independent of the device culture.
		/// </summary>
		internal string GetCaseTargetStatus(SuspectConclusion status)
		{
			var entryId = "LOC_CASE_TARGET_STATUS_" + status.ToString().ToUpperInvariant();
			return Localization.Instance.GetText(entryId);
		}

		public string GetGachaDescription(string id)
		{
			string entryId = "LOC_GACHA_" + id + "_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		public string GetGachaShortDescription(string id)
		{
			string entryId = "LOC_GACHA_" + id + "_SHORT_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Upper-cases the enum member name, so both GetCurrencyName overloads build the same key
		/// for the same name.
		/// </summary>
		public string GetCurrencyName(CurrencyType id)
		{
			string entryId = "LOC_CURRENCY_" + id.ToString().ToUpperInvariant() + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		public string GetCurrencyName(string id)
		{
			string entryId = "LOC_CURRENCY_" + id.ToUpperInvariant() + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		internal string GetCaseFileDescription(int caseId)
		{
			string entryId = "LOC_CASE_" + caseId + "_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Here the id is used with its casing unchanged. The amount comes first, followed by one
		/// space; for example 50 gives "50 " followed by the currency text.
		/// </summary>
		public string GetCurrencyAmount(string id, int amount)
		{
            string entryId = "LOC_CURRENCY_" + id + "_NAME";
            return amount + " " + Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Same key as GetCurrencyName(CurrencyType), with the amount and a space in front.
		/// </summary>
		public string GetCurrencyAmount(CurrencyType id, int amount)
		{
			string entryId = "LOC_CURRENCY_" + id.ToString().ToUpperInvariant() + "_NAME";
			return amount + " " + Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Upper-cases with the current culture, unlike the invariant upper-casing used by the
		/// currency and guild getters.
		/// </summary>
		public string GetStatName(StatName stat)
		{
			string entryId = "LOC_STAT_NAME_" + stat.ToString().ToUpper();
			return Localization.Instance.GetText(entryId);
		}

		public string GetDamageTypeName(Localization.DamageName name)
		{
            string entryId = "LOC_DAMAGE_NAME_" + name.ToString().ToUpper();
            return Localization.Instance.GetText(entryId);
		}

		internal string GetMemoryTagName(string tag)
		{
            string entryId = "LOC_MEMORY_TAG_" + tag;
            return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Builds a signed stat line. Multiplier fields are shown as percentages; for example Value
		/// 0.15 on Multiplier gives "+15% " plus the stat name, while Value -20 on another field
		/// gives "-20 " plus the stat name.
		/// </summary>
		internal string GetStatEntry(StatListEntry statListEntry)
		{
			string statName = GetStatName(statListEntry.Name);
			// Only a strictly positive Value gets "+", so a Value of zero is shown with "-".
			string sign = statListEntry.Value > 0 ? "+" : "-";
			if (statListEntry.Field == StatField.Multiplier)
			{
				// Scales to a percentage and drops the sign, which is already in sign;
				// ToString("0") then rounds to a whole number, so 0.125 becomes "13%".
				var stats = Mathf.Abs((float)(statListEntry.Value*100));
				return string.Format("{0}{1} {2}", sign, (stats.ToString("0") + "%"), statName);
			}
			else
			{
				return string.Format("{0}{1} {2}", sign, Mathf.Abs((float)statListEntry.Value).ToString("0"), statName);
			}
		}
		public string GetCharacterName(string id)
		{
			string entryId = "LOC_CHARACTER_" + id + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		public string GetXPItemName(string id)
		{
			string entryId = "LOC_XPITEM_" + id + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		public string GetMemoryName(string id)
		{
			string entryId = "LOC_MEMORY_" + id + "_TITLE";
			return Localization.Instance.GetText(entryId);
		}

		public string GetCharacterDescription(string id)
		{
			string entryId = "LOC_CHARACTER_" + id + "_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		public string GetSoloClueMissionDescription(string id)
		{
			string entryId = "LOC_MISSION_GRIND_" + id + "_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		public string GetFTUEMissionDescription(string id)
		{
			string entryId = "LOC_MISSION_FTUE_" + id + "_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// The rarity number is appended directly, so id X with rarity 3 reads LOC_MEMORY_X_PART3.
		/// </summary>
		internal string GetMemoryStory(string id, int rarity)
		{
			string entryId = "LOC_MEMORY_" + id + "_PART" + rarity;
			return Localization.Instance.GetText(entryId);
		}

		public string GetSkillName(string id)
		{
			string entryId = "LOC_CHARACTERS_SKILL_" + id;
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Converts the numeric skill id to its string id using the GameManager singleton's content
		/// manager, so that singleton must already exist.
		/// </summary>
		public string GetSkillName(int id)
		{
			string entryId = "LOC_CHARACTERS_SKILL_" + CharacterStats.SkillIdToString(id, QuareTor.Sdk.Core.SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Resolves the raw description text, then for each effect of the skill at index N replaces
		/// {cN} with the apply chance, {dN} with the duration and {vN} with the value.
		/// </summary>
		public string GetSkillDescription(string id, IContentManager cm)
		{
			string entryId = "LOC_CHARACTERS_SKILL_DESCRIPTION_" + id;
			string formattedDescription;
			// Cached text is keyed by skill id only, and a cached entry is returned unchanged for
			// every later call with the same id until the language changes.
			if (_cachedEntries.TryGetValue(entryId, out formattedDescription)) {
				return formattedDescription;
			}

			//Find the skill.

			Skills skillFromSkillId = cm.GetContent<SkillsList>("BinaryGed/SkillsList").Find(item => item.Id == id);
			// The position of each effect id in this array is the N used in its placeholders.
			string[] skillEffects = skillFromSkillId.GetEffects();

			try
			{
				// Unformatted text is needed so the placeholders are still present for the
				// replacements below. A missing key logs an error and returns the key itself,
				// which is not cached, so the lookup runs again on the next call.
				formattedDescription = Localization.Instance.GetUnformattedText(entryId);
			}
			catch (KeyNotFoundException)
			{
				Debug.LogError("Missing localisation Key:" + entryId);
				return entryId;
			}

			//STEP 2 find the description and localize it
			for (int i = 0; i < skillEffects.Length; i++)
			{
				// The effect list content is fetched again for every effect before the match by
				// id.
				SkillEffects skillEffectFound = cm.GetContent<SkillEffectsList>("BinaryGed/SkillEffectsList").Find(item => item.Id == skillEffects[i]);
				// ApplyChance is a fraction: 0.25 becomes "25%".
				string chance = (skillEffectFound.ApplyChance * 100.0f) + "%";
				string duration = skillEffectFound.Duration.ToString();
				string effect = Mathf.Abs(skillEffectFound.Value).ToString();
				// Multiplier effects are shown as percentages, so a Value of -0.1 becomes "10%".
				// Other effects keep the absolute raw value.
				if ((Pegasus.Model.SkillsField) skillEffectFound.Field == SkillsField.Multiplier)
				{
					effect = Mathf.Abs(skillEffectFound.Value*100.0f) + "%";
				}

				// For the second effect (i = 1) this replaces {c1}, {d1} and {v1}. Placeholders
				// with no matching effect index stay in the text.
				formattedDescription = formattedDescription.Replace("{c" + i + "}", chance);
				formattedDescription = formattedDescription.Replace("{d" + i + "}", duration);
				formattedDescription = formattedDescription.Replace("{v" + i + "}", effect);
			}

			// Add it to the cache
			_cachedEntries.Add(entryId, formattedDescription);

			// Reached only when the key was not found in the cache at the top of the method, so
			// the Add above meets a key that is not yet present.
			return formattedDescription;
		}

		public string GetTimedMissionName(string id)
		{
			string entryId = "LOC_MISSION_TIMED_" + id + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		public string GetTimedMissionDescription(string id)
		{
			string entryId = "LOC_MISSION_TIMED_" + id + "_DESCRIPTION";
			return Localization.Instance.GetText(entryId);
		}

		public string GetCampaignName(string id)
		{
			string entryId = "LOC_MISSION_CAMPAIGN_" + id + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// For the same number, builds the same key as the string overload.
		/// </summary>
		public string GetCampaignName(int id)
		{
			string entryId = "LOC_MISSION_CAMPAIGN_" + id + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Campaign 2, mission 5 gives LOC_MISSION_CAMPAIGN_2_MISSION_5_NAME.
		/// </summary>
		public string GetCampaignMissionName(int campaignId, int missionId)
		{
			string entryId = "LOC_MISSION_CAMPAIGN_" + campaignId + "_MISSION_" + missionId + "_NAME";
			return Localization.Instance.GetText(entryId);
		}
		public string GetCharacterAlignment(string id)
		{
			string entryId = "LOC_CHARACTER_ALIGNMENT_" + id;
			return Localization.Instance.GetText(entryId);
		}
		public string GetCharacterAlignment(int id)
		{
			string entryId = "LOC_CHARACTER_ALIGNMENT_" + id;
			return Localization.Instance.GetText(entryId);
		}
		public string GetCharacterClass(string id)
		{
			string entryId = "LOC_CHARACTER_TYPE_" + id;
			return Localization.Instance.GetText(entryId);
		}
		public string GetEvolutionMaterialType(int level)
		{
			string entryId = "LOC_EVOLUTION_MATERIAL_LEVEL_" + level;
			return Localization.Instance.GetText(entryId);
		}
		/// <summary>
		/// Dungeon 3 at difficulty 1 gives LOC_MISSION_DAILY_3_1_NAME.
		/// </summary>
		public string GetDailyDungeonName(int dungeonId, int difficultyId)
		{
			string entryId = "LOC_MISSION_DAILY_" + dungeonId + "_" + difficultyId + "_NAME";
			return Localization.Instance.GetText(entryId);
		}

		public string GetCaseFileTitle(string caseFileId)
		{
			string entryId = "LOC_CASE_" + caseFileId + "_TITLE";
			return Localization.Instance.GetText(entryId);
		}

		public string GetCaseFileTitle(int caseFileId)
		{
			string entryId = "LOC_CASE_" + caseFileId + "_TITLE";
			return Localization.Instance.GetText(entryId);
		}

		public string GetCaseFileDifficulty(int difficulty)
		{
			string entryId = "LOC_CASE_DIFFICULTY_" + difficulty;
			return Localization.Instance.GetText(entryId);
		}

		public string GetDailyDungeonDifficulty(string difficultyId)
		{
			string entryId = "LOC_MISSION_DAILY_DIFFICULTY_" + difficultyId;
			return Localization.Instance.GetText(entryId);
		}

		public string GetDailyDungeonDifficulty(int difficultyId)
		{
			string entryId = "LOC_MISSION_DAILY_DIFFICULTY_" + difficultyId;
			return Localization.Instance.GetText(entryId);
		}

		public string GetSoloClueDifficulty(int difficultyId)
		{
			string entryId = "LOC_MISSION_DIFFICULTY_" + difficultyId;
			return Localization.Instance.GetText(entryId);
		}

		public string GetMapLocationTypeName(MapLocationType typeId)
		{
			string entryId = "LOC_LOCATIONS_TYPE_" + typeId.ToString().ToUpperInvariant();
			return Localization.Instance.GetText(entryId);
		}

		public string GetMapLocationName(string typeId)
		{
			string entryId = "LOC_LOCATIONS_NAME_" + typeId;
			return Localization.Instance.GetText(entryId);
		}

		/// <summary>
		/// Lists what a gacha box can give, one line per entry. Null and empty strings are removed
		/// from the four filter lists before they reach CashierModel.
		/// </summary>
		public string GetDescriptionOfGachaContent(GachaBox box)
		{
			List<string> alignmentExclude = new List<string>(from x in box.GetAlignmentExclude()
				where !String.IsNullOrEmpty(x)
				select x);
			List<string> alignmentInculde = new List<string>(from x in box.GetAlignmentInclude()
				where !String.IsNullOrEmpty(x)
				select x);
			List<string> itemTagExclude = new List<string>(from x in box.GetItemTagExclude()
				where !String.IsNullOrEmpty(x)
				select x);
			List<string> itemTagInclude = new List<string>(from x in box.GetItemTagInclude()
				where !String.IsNullOrEmpty(x)
				select x);

			var description = new StringBuilder();

			// ItemType.None, and any type not listed here, leaves the builder empty, so an empty
			// string is returned.
			switch (box.ItemType)
			{
				case ItemType.None:
					break;
				case ItemType.Character:
					// A box tied to one specific item names just that item and ignores rarities
					// and filters.
					if (box.SpecificItem)
					{
						description.AppendLine(GetCharacterName(box.ItemId));
					}
					else
					{
						var matchingCharacters = new List<Characters>();
						var itemRarities = box.GetItemRarity();
						// For each rarity the matching characters are appended. Unlike the other
						// item types, no rarity heading line is written here.
						for (int i = 0; i < itemRarities.Length; i++)
						{
							matchingCharacters = CashierModel.GetMatchingCharacters(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, itemRarities[i], alignmentExclude, alignmentInculde, itemTagExclude, itemTagInclude);
							for (int j = 0; j < matchingCharacters.Count; j++)
							{
								description.AppendLine(GetCharacterName(matchingCharacters[j].Id));
							}
						}
					}
					break;
				case ItemType.XpItem:
					if (box.SpecificItem)
					{
						description.AppendLine(GetXPItemName(box.ItemId));
					}
					else
					{
						var matchingXpItems = new List<XpItems>();
						var itemRarities = box.GetItemRarity();
						for (int i = 0; i < itemRarities.Length; i++)
						{
							matchingXpItems = CashierModel.GetMatchingXpItems(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, itemRarities[i], alignmentExclude, alignmentInculde, itemTagExclude, itemTagInclude);
							// The rarity value is passed to GetText as an argument together with
							// the key, and the result becomes a heading before that rarity's
							// items.
							description.AppendLine(GetText("LOC_RARITY_{0}", itemRarities[i]));
							for (int j = 0; j < matchingXpItems.Count; j++)
							{
								description.AppendLine(GetXPItemName(matchingXpItems[j].Id));
							}

						}
					}
					break;
				case ItemType.Currency:
					// ItemId is parsed into CurrencyType ignoring case. A name that is not a
					// member makes Enum.Parse throw.
					description.AppendLine(string.Format("{0} {1}", GetGachaBoxItemAmount(box), GetCurrencyName((CurrencyType)Enum.Parse(typeof(CurrencyType), box.ItemId, true))));
					break;
				case ItemType.Memory:
					if (box.SpecificItem)
					{
						description.AppendLine(GetMemoryName(box.ItemId));
					}
					else
					{
						var matchingMemories = new List<Memories>();
						var itemRarities = box.GetItemRarity();
						for (int i = 0; i < itemRarities.Length; i++)
						{
							// Memories are filtered by item tags only; the alignment lists are not
							// passed.
							matchingMemories = CashierModel.GetMatchingMemories(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, itemRarities[i], itemTagExclude, itemTagInclude);
							description.AppendLine(GetText("LOC_RARITY_{0}", itemRarities[i]));
							for (int j = 0; j < matchingMemories.Count; j++)
							{
								description.AppendLine(GetMemoryName(matchingMemories[j].Id));
							}

						}
					}
					break;
				case ItemType.EvolutionMaterial:
					if (box.SpecificItem)
					{
						// For evolution materials the item id itself is used as the localization
						// key.
						description.AppendLine(GetText(box.ItemId));
					}
					else
					{
						var matchingEvolutionMaterials = new List<EvolutionMaterials>();
						var itemRarities = box.GetItemRarity();
						for (int i = 0; i < itemRarities.Length; i++)
						{
							matchingEvolutionMaterials = CashierModel.GetMatchingEvolutionMaterials(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, itemRarities[i], alignmentExclude, alignmentInculde, itemTagExclude, itemTagInclude);
							description.AppendLine(GetText("LOC_RARITY_{0}", itemRarities[i]));
							for (int j = 0; j < matchingEvolutionMaterials.Count; j++)
							{
								description.AppendLine(GetText(matchingEvolutionMaterials[j].Id));
							}

						}
					}
					break;
				case ItemType.Intel:
					// The amount is written before the text for LOC_INTEL, using the same amount
					// format as currency and player XP.
					description.AppendLine(string.Format("{0} {1}", GetGachaBoxItemAmount(box), GetText("LOC_INTEL")));
					break;
				case ItemType.PlayerXp:
					description.AppendLine(string.Format("{0} {1}", GetGachaBoxItemAmount(box), GetText("LOC_PLAYER_XP")));
					break;
				case ItemType.SoftSubscription:
					description.AppendLine(GetText("LOC_SOFT_SUBSCIRPTION_CONTENTS_TODO"));
					break;
			}

			return description.ToString();
		}

		/// <summary>
		/// Shows a range when the maximum exceeds the minimum, so 1 and 3 give "1 - 3". Otherwise
		/// only the maximum is shown, so 5 and 5 give "5".
		/// </summary>
		private string GetGachaBoxItemAmount(GachaBox box)
		{
			if (box.AmountMax > box.AmountMin)
			{
				return string.Format("{0} - {1}", box.AmountMin, box.AmountMax);
			}
			else
			{
				return box.AmountMax.ToString();
			}
		}

		/// <summary>
		/// Describes the current purchase step of a shop item. For each box in that step it asks
		/// the cashier for gacha chances over the box's pull count, then describes every gacha box
		/// that appears as a key in those chances. Returns an empty string when there is no current
		/// step.
		/// </summary>
		public string GetDescriptionOfShopProduct(ShopItemModel item)
		{
			_stringBuilder.Length = 0;        //we're re-using the string builder so reset it!
			var purchase = item.GetCurrentStep(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
			if (purchase == null)
			{
				return string.Empty;
			}

			var boxes = purchase.Boxes;
			var gachaBoxList = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<GachaBoxList>("BinaryGed/GachaBoxList");
			var cashier = SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier;
			// foreach box definition
			for (var i = 0; i < boxes.Count; i++)
			{
				//foreach content that the box can give us
				var gachaChances = cashier.GetChancesForGachaPull(
					boxes[i].GachaBoxId, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager,
					boxes[i].AmountOfPulls, 0);
				// Each key of the chance collection is matched against GachaBox.Id, and the box
				// found is described.
				foreach (var pulledItem in gachaChances)
				{
					var gachaBox = gachaBoxList.Find(box => pulledItem.Key == box.Id);
					// Each description already ends with a line break, so AppendLine leaves a
					// blank line between boxes.
					_stringBuilder.AppendLine(GetDescriptionOfGachaContent(gachaBox));
				}
			}
			return _stringBuilder.ToString();
		}

		public string GetGuildAmbition(GuildPurpose typeId)
		{
			// Guild enum names are upper-cased invariantly, for example LOC_UI_GUILD_AMBITION_
			// followed by the upper-case member name.
			var entryId = "LOC_UI_GUILD_AMBITION_" + typeId.ToString().ToUpperInvariant();
			return Localization.Instance.GetText(entryId);
		}

		public string GetGuildType(GuildJoinType typeId)
		{
			string entryId = "LOC_UI_GUILD_POLICY_" + typeId.ToString().ToUpperInvariant();
			return Localization.Instance.GetText(entryId);
		}

		public string GetGuildMemberRank(GuildRank typeId)
		{
			string entryId = "LOC_UI_GUILD_RANK_" + typeId.ToString().ToUpperInvariant();
			return Localization.Instance.GetText(entryId);
		}

		public string GetLevelupFeature(LevelupFeature feature)
		{
			// The feature enum name keeps its original casing in the key.
			var entryId = "LOC_UI_FEATURE_NAME_" + feature;
			return GetText(entryId);
		}

		public string GetDefeatTip (string tipId) {
			var entryId = "LOC_UI_DEFEAT_TIP_" + tipId;
			return this.GetText(entryId);
		}

		/// <summary>
		/// Maps a guild system message type to its key and fills in the names. PlayerPromoted and
		/// PlayerDemoted read items[0], and PlayerGotCharacter reads items[0] and items[1], so
		/// items must hold at least that many entries. Unlisted types return an empty string.
		/// </summary>
		public string GetSystemMessage(SystemMessageType type, string senderName, string targetName, List<string> items)
		{
			switch (type)
			{
				case SystemMessageType.PlayerJoinedGuild:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERJOINEDGUILD{joiner}", senderName);
				case SystemMessageType.JoinInvitationCanceled:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_JOININVITATIONCANCELED{canceler}{target}", senderName, targetName);
				case SystemMessageType.RequestToJoinCanceled:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_REQUESTTOJOINCANCELED{canceler}", senderName);
				case SystemMessageType.GuildInfoWasEdited:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_GUILDINFOWASEDITED{sender}", senderName);
				case SystemMessageType.PlayerInvitedToGuild:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERINVITEDTOGUILD{invitor}{targed}", senderName, targetName);
				case SystemMessageType.PlayerKickedFromTheGuild:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERKICKEDFROMTHEGUILD{kicker}{target}", senderName, targetName);
				case SystemMessageType.PlayerBannedFromTheGuild:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERBANNEDFROMTHEGUILD{banner}{target}", senderName, targetName);
				case SystemMessageType.PlayerLeftTheGuild:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERLEFTTHEGUILD{leaver}", senderName);
				case SystemMessageType.PlayerPromoted:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERPROMOTED{promoter}{target}{rank}", senderName, targetName, items[0]);
				case SystemMessageType.PlayerDemoted:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERDEMOTED{promoter}{target}{rank}", senderName, targetName, items[0]);
				case SystemMessageType.PlayerRejectedInvite:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERREJECTEDINVITE{rejector}", senderName);
				case SystemMessageType.RequestRejected:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_REQUESTREJECTED{rejector}{target}", senderName, targetName);
				case SystemMessageType.PlayerGotCharacter:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERGOTCHARACTER{sender}{character}{rarity}", senderName, items[0], items[1]);
				case SystemMessageType.PlayerRequestedToJoin:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_PLAYERREQUESTEDTOJOIN{sender}", senderName);
				case SystemMessageType.NewLeader:
					return Localization.Instance.GetText("LOC_UI_SYSTEM_NEWLEADER{sender}{target}", senderName, targetName);
				default: 
					return string.Empty;
			}
		}

		/// <summary>
		/// Gets the instance of the localization manager to provide wirtual live localization in Unity.
		/// </summary>
		public static Localization Instance
		{
			// Creates the instance on first access and returns the same one after that.
			get
			{
				if (s_instance == null)
				{
					s_instance = new Localization();
				}

				return s_instance;
			}
		}

		/// <summary>
		/// Every key getter in this class ends here. The key and arguments are passed unchanged to
		/// the SDK localization singleton.
		/// </summary>
		public string GetText(string textId, params object[] arguments)
		{
			return QuareTor.Sdk.UX.Globalization.Localization.Instance.GetText(textId, arguments);
		}

		/// <summary>
		/// Returns text with no argument substitution. GetSkillDescription catches the
		/// KeyNotFoundException raised through this call.
		/// </summary>
		public string GetUnformattedText(string textId)
		{
			return QuareTor.Sdk.UX.Globalization.Localization.Instance.GetUnformattedText(textId);
		}

		public delegate void LanguageChangedCallback(string newLanguageID);
        public event LanguageChangedCallback OnLocalizationLanguageChanged;
        /// <summary>
        /// Clears the skill description cache before notifying listeners, so listeners that query
        /// text again get it built in the new language.
        /// </summary>
        public void OnLocalizationLanguageChangedCallback(string language)
        {
            _cachedEntries.Clear();
            if (this.OnLocalizationLanguageChanged != null) {
				this.OnLocalizationLanguageChanged.Invoke (language);
			}
        }

		/// <summary>
		/// Reports the SDK's Ready flag.
		/// </summary>
		public bool LocalizationsLoaded()
		{
			return QuareTor.Sdk.UX.Globalization.Localization.Instance.Ready;
		}


		/// <summary>
		/// Casts the SDK instance to ContentLocalizationProvider. Any other provider type makes the
		/// cast throw.
		/// </summary>
		public void ChangeLanguage(string language)
		{
			((ContentLocalizationProvider)QuareTor.Sdk.UX.Globalization.Localization.Instance).ChangeLanguage(language);
		}

		/// <summary>
		/// With a scene, the key gets a _SCENE suffix and the localized location name as its
		/// argument. For example step MAP with scene Harbor resolves LOC_LOADING_STEP_MAP_SCENE
		/// with the text of LOC_LOCATIONS_NAME_Harbor. A null or empty scene uses
		/// LOC_LOADING_STEP_MAP with no argument.
		/// </summary>
		internal string GetLoadingStepName(string stepName, string sceneName = null)
		{
			if (!string.IsNullOrEmpty(sceneName)) {
				return GetText("LOC_LOADING_STEP_" + stepName + "_SCENE", GetMapLocationName(sceneName));
			}
			return GetText("LOC_LOADING_STEP_" + stepName);
		}
	}
}
