/*
 * Debug popup that lists game data sheet paths as buttons and, on a click, prints every item of
 * the chosen sheet. On its first open it joins three GameManager path arrays into gedsToLoad and
 * makes one button per path, whose click passes the button's index to GedButton. GedButton
 * compares that path against a fixed set of sheet names, loads the matching list through
 * ContentManager and hands each item to AddRow. AddRow uses reflection to append the item's Id and
 * all public property values to the body text.
 */
using System.Collections.Generic;
using System.Reflection;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus;
using Pegasus.Model;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
	using GED_OBJECT = IGedItem;

	public class DebugGedValidationPopup : PopupBase
	{
		[SerializeField] private GameObject _gedButtonPrefab;
		[SerializeField] private Transform _buttonHolder;
		[SerializeField] private TextMeshProUGUI _title;
		[SerializeField] private TextMeshProUGUI _body;
		
		/// <summary>
		/// Keeps the buttons from being built a second time when the popup is opened again.
		/// </summary>
		private bool _buttonsInitialized = false;

		/// <summary>
		/// Button index i maps to gedsToLoad[i]; GedButton relies on this order staying fixed after
		/// the buttons are made.
		/// </summary>
		private List<string> gedsToLoad = new List<string>();

		public override void OnOpen()
		{
			if (!_buttonsInitialized)
			{
				// The three arrays are joined in this order with no deduplication, so a path
				// listed in two arrays gets two buttons that show the same sheet.
				gedsToLoad = new List<string>(GameManager.GED_SHEETS);
				gedsToLoad.AddRange(GameManager.CREATE_PLAYER_GED_SHEETS);
				gedsToLoad.AddRange(GameManager.INITIAL_GED_SHEETS);
				
				for (var i = 0; i < gedsToLoad.Count; i++)
				{
					GameObject newGedButton = Instantiate(_gedButtonPrefab);
					newGedButton.transform.localPosition = Vector3.zero;
					newGedButton.transform.localScale = Vector3.one;
					// With worldPositionStays false, the zero position and unit scale set above
					// are kept as local values under _buttonHolder.
					newGedButton.transform.SetParent(_buttonHolder, false);
					// The label is the part after the first slash, for example
					// "BinaryGed/ConfigList" becomes "ConfigList"; every path must contain a
					// slash, or index 1 does not exist.
					newGedButton.GetComponentInChildren<TextMeshProUGUI>().text = gedsToLoad[i].Split('/')[1];
					// A copy made on each pass: a for loop's variable is shared, so a lambda
					// capturing i would see its final value, gedsToLoad.Count, on every button.
					int index = i;
					newGedButton.GetComponent<ButtonAnalytics>().onClick.AddListener(() => GedButton(index));
					newGedButton.SetActive(true);
				}

				// Set only after every button exists.
				_buttonsInitialized = true;
			}
			
		}

		public void OnClickClose()
		{
			SingletonMonoBehaviour<PopupManager>.Instance.Close<DebugGedValidationPopup>();
		}

		/// <summary>
		/// Formats an item through reflection, so a property added to an item class shows up
		/// without changes here.
		/// </summary>
		private void AddRow(GED_OBJECT v)
		{
			// Each item becomes a bold Id header followed by one tab-indented name: value line per
			// public property; a null value prints as empty text.
			string row = "<b>[" + v.Id + "]</b>\n";
			PropertyInfo[] properties = v.GetType().GetProperties();

			foreach (PropertyInfo p in properties)
			{
				row += "\t" + p.Name + ": " + p.GetValue(v) + "\n";
			}
			
			// Appends to the rows already written; GedButton empties the body first, so clicks do
			// not pile up. Two blank lines follow each row.
			_body.text += row;
			_body.text += "\n\n";
		}

		/// <summary>
		/// Sets the title, empties the body and fills it from whichever block matches the path; a
		/// path with no matching block leaves only the title.
		/// </summary>
		void GedButton(int sheetIndex)
		{
			string gedSheetToShow = gedsToLoad[sheetIndex];
			
			Debug.Log("Showing " + gedSheetToShow);
			_title.text = gedSheetToShow;
			// Emptied before the lookup so rows from the sheet shown before do not remain.
			_body.text = string.Empty;

			// Each block pairs one exact path with the content class passed to GetContent, and the
			// list is fetched again on every click.
			if (gedSheetToShow == "BinaryGed/AIValuesList")
			{
				AIValuesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<AIValuesList>(gedSheetToShow);

				// Rows appear in the list's enumeration order.
				foreach (var v in _list)
				{
					// Items must implement IGedItem: the as cast yields null otherwise, and AddRow
					// reads v.Id.
					AddRow(v as GED_OBJECT);
				}
			}

			// The blocks are separate if statements, not else-if, so every comparison runs on each
			// click; because the paths differ, at most one block matches.
			if (gedSheetToShow == "BinaryGed/CharacterAlignmentList")
			{
				CharacterAlignmentList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharacterAlignmentList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/CharactersList")
			{
				CharactersList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharactersList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/CharacterClassList")
			{
				CharacterClassList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharacterClassList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/CharacterCurveList")
			{
				CharacterCurveList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<CharacterCurveList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/ConfigList")
			{
				ConfigList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<ConfigList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoriesPowerCurveList")
			{
				MemoriesPowerCurveList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoriesPowerCurveList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/GachaList")
			{
				GachaList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<GachaList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			// String == compares the whole path ordinally and case-sensitively, so the button
			// label alone, or a path spelled with different case, matches no block.
			if (gedSheetToShow == "BinaryGed/GachaBoxList")
			{
				GachaBoxList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<GachaBoxList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/LocationChallengesList")
			{
				LocationChallengesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<LocationChallengesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/GrindMissionsList")
			{
				GrindMissionsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<GrindMissionsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/TimedMissionsList")
			{
				TimedMissionsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<TimedMissionsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoriesList")
			{
				MemoriesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoriesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoryCurvesList")
			{
				MemoryCurvesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoryCurvesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoryUpgradeList")
			{
				MemoryUpgradeList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoryUpgradeList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoryRemovalCostsList")
			{
				MemoryRemovalCostsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoryRemovalCostsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoryCurvesNewList")
			{
				MemoryCurvesNewList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoryCurvesNewList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoryStatBonusesList")
			{
				MemoryStatBonusesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoryStatBonusesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MemoryTagsList")
			{
				MemoryTagsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MemoryTagsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/SkillsList")
			{
				SkillsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<SkillsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/PlayerXPList")
			{
				PlayerXPList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<PlayerXPList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/SkillEffectsList")
			{
				SkillEffectsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<SkillEffectsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/SkillExpressionsList")
			{
				SkillExpressionsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<SkillExpressionsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/XpItemsList")
			{
				XpItemsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<XpItemsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}
			
			// The same sheet DailyDungeonListPopup loads for icon lookup; the row order shown here
			// is the index order that its GetRewardImages relies on.
			if (gedSheetToShow == "BinaryGed/EvolutionMaterialsList")
			{
				EvolutionMaterialsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<EvolutionMaterialsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}
			
			if (gedSheetToShow == "BinaryGed/EvolutionAmountsList")
			{
				EvolutionAmountsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<EvolutionAmountsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/DailyDungeonsList")
			{
				DailyDungeonsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<DailyDungeonsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}
			
			if (gedSheetToShow == "BinaryGed/MapConfigList")
			{
				MapConfigList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapConfigList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MapLocationsList")
			{
				MapLocationsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapLocationsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/LocationUnlockList")
			{
				LocationUnlockList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<LocationUnlockList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/MapTileConfigList")
			{
				MapTileConfigList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<MapTileConfigList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/NarrativeList")
			{
				NarrativeList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<NarrativeList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/StoryMissionsList")
			{
				StoryMissionsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<StoryMissionsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/StoryBattlesList")
			{
				StoryBattlesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<StoryBattlesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/NarrativeMomentsList")
			{
				NarrativeMomentsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<NarrativeMomentsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}
			
			if (gedSheetToShow == "BinaryGed/SpecialMomentsList")
			{
				SpecialMomentsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<SpecialMomentsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			// An empty list adds no rows, leaving the body empty under the title.
			if (gedSheetToShow == "BinaryGed/FakePlayerProfilesList")
			{
				FakePlayerProfilesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<FakePlayerProfilesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/EvidenceList")
			{
				EvidenceList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<EvidenceList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/BattleXPList")
			{
				BattleXPList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<BattleXPList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/BattleXPBonusList")
			{
				BattleXPBonusList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<BattleXPBonusList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/StatLimitsList")
			{
				StatLimitsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<StatLimitsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/GuildRanksList")
			{
				GuildRanksList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<GuildRanksList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/GuildSearchParamsList")
			{
				GuildSearchParamsList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<GuildSearchParamsList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/EvidenceGatheringList")
			{
				EvidenceGatheringList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<EvidenceGatheringList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/FTUEList")
			{
				FTUEList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<FTUEList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			if (gedSheetToShow == "BinaryGed/FTUEBattlesList")
			{
				FTUEBattlesList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<FTUEBattlesList>(gedSheetToShow);

				foreach (var v in _list)
				{
					AddRow(v as GED_OBJECT);
				}
			}

			// A new sheet needs both a path in one of the GameManager arrays, which gives it a
			// button, and a block like this one, which gives it rows.
			if (gedSheetToShow == "BinaryGed/FTUEMultiStepList")
			{
				FTUEMultiStepList _list = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<FTUEMultiStepList>(gedSheetToShow);

				foreach (var v in _list)
				{
					// AddRow writes _body.text twice per item, so a sheet of 50 items rewrites the
					// whole text 100 times.
					AddRow(v as GED_OBJECT);
				}
			}
		}
	}
}
