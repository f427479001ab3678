/*
 * Picks one localized hint to show after a lost battle. Battle checks run first, in a fixed
 * priority order, and the first one that applies wins: team roles compared with the roster, then
 * the abilities used, then targeting, then energy costs. If none applies, progression hints about
 * XP items, memories and levelling are tried. Each check reads the team, inventories and turn log
 * it is given, plus the two inspector thresholds and the role codes held in fields. A matched
 * check yields a key that is localized; if nothing matches, an empty string is returned.
 */
using System.Collections.Generic;
using UnityEngine;
using QuareTor.Sdk.Core;
using Pegasus.Model;
using Pegasus.Model.Combat;
using Pegasus.Model.Character;
using System;
using Brivatec.Sdk.Math;

namespace Pegasus.UX
{
	public class DefeatTipAnalyzer : MonoBehaviour
	{
		/// <summary>
		/// Role codes compared against each character's CharacterType stat final value; a character
		/// belongs to a role when the values are equal.
		/// </summary>
		readonly FixedPoint _dpsValue = (FixedPoint)1d, _tankValue = (FixedPoint)2d, _assassinValue = (FixedPoint)3d, _casterValue = (FixedPoint)4d, _supportValue = (FixedPoint)5d;

		/// <summary>
		/// Minimum enemy wave size for the AoE hint to be considered; smaller waves skip that
		/// check.
		/// </summary>
		[SerializeField]
		int _aoeRequiredEnemyThreshold;
		/// <summary>
		/// A skill whose EnergyCost is at least this value counts as high-cost in
		/// ShouldUseEnergyManipulation.
		/// </summary>
		[SerializeField]
		int _highEnergyCostSkillThreshold;


		/// <summary>
		/// The battle tip has priority, and the generic tip is only tried when no battle tip
		/// applies. The result is passed through localization only when a key was found; an empty
		/// string is returned unchanged.
		/// </summary>
		public string GetOnDefeatTip( List<CharacterModel> playerTeam, CharacterInventoryModel characterInventory, XpItemInventoryModel xpInventory, MemoryInventoryModel memoryInventory, int enemyWaveMaxSize, List<CombatModel.TurnAction> turnActions, List<CombatModel.Unit> units )
		{
			string tip = GetBattleTip( playerTeam, characterInventory, enemyWaveMaxSize, turnActions);

			if ( tip == string.Empty)
			{
				tip = GetGenericTip( playerTeam, xpInventory, memoryInventory);
			}

			return (tip != string.Empty) ? Localization.Instance.GetDefeatTip( tip) : tip;
		}

		string GetBattleTip( List<CharacterModel> playerTeam, CharacterInventoryModel characterInventory, int enemyWaveMaxSize, List<CombatModel.TurnAction> turnActions)
		{
			// A role is suggested only when the team lacks it and the roster owns at least one
			// character of it, so the player can actually follow the hint. Support is checked
			// before tank.
			if (!HasClassInTeam( playerTeam, _supportValue) && HasClassInRoster( characterInventory, _supportValue))
			{
				return "USE_SUPPORT";
			}
			else if (!HasClassInTeam( playerTeam, _tankValue) && HasClassInRoster( characterInventory, _tankValue))
			{
				return "USE_TANK";
			}
			else if (!HasClassInTeam( playerTeam, _dpsValue)  && !HasClassInTeam( playerTeam, _assassinValue))
			{
				bool hasDPSInRoster = HasClassInRoster( characterInventory, _dpsValue);
				bool hasAssasinInRoster = HasClassInRoster( characterInventory, _assassinValue);

				if (hasDPSInRoster && hasAssasinInRoster)
				{
					return "USE_DPS_OR_ASSASSIN";
				}
				else if (hasDPSInRoster)
				{
					return "USE_DPS";
				}
				else if (hasAssasinInRoster)
				{
					return "USE_ASSASSIN";
				}
			}

			if (!HasClassInTeam( playerTeam, _casterValue) && HasClassInRoster( characterInventory, _casterValue))
			{
				return "USE_CASTER";
			}
			else if (ShouldUseOtherThanBasicAbilities( playerTeam, turnActions))
			{
				return "USE_NON_BASIC_ABILITIES";
			}
			else if (ShouldUseAoEAbilities( playerTeam, enemyWaveMaxSize))
			{
				return "USE_AOE_ABILITIES";
			}
			else if (ShouldUseEnergyManipulation( playerTeam))
			{
				return "USE_ENERGY_ABILITIES";
			}

			return string.Empty;
		}

		/// <summary>
		/// Linear scan that stops at the first team member whose role code matches; an empty team
		/// gives false.
		/// </summary>
		bool HasClassInTeam( List<CharacterModel> playerTeam, FixedPoint charType)
		{
			for(int i = 0; i < playerTeam.Count; ++i)
			{
				if ( playerTeam[i].StatsModel.Stats.CharacterType.FinalValue == charType)
				{
					return true;
				}
			}
			return false;
		}

		bool HasClassInRoster( CharacterInventoryModel characterInventory, FixedPoint charType)
		{
			for (int i = 0; i < characterInventory.Inventory.Count; ++i)
			{
				if (characterInventory.Inventory[i].StatsModel.Stats == null)
				{
					// Roster entries whose stats have not been built yet are computed from content
					// before their role is read. The scan stops at the first match, so entries
					// after it may remain uncomputed.
					characterInventory.Inventory[i].UpdateStats( SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
				}
				if (characterInventory.Inventory[i].StatsModel.Stats.CharacterType.FinalValue == charType)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Counts player-controlled skill actions in the turn log. It returns false as soon as one
		/// of them used a skill at index above 0 whose skill has at least one effect applying a
		/// status effect. If no such action exists, it returns true when at least one player skill
		/// action happened. UnitIndex and SkillIndex are used directly to index playerTeam and its
		/// skills.
		/// </summary>
		bool ShouldUseOtherThanBasicAbilities( List<CharacterModel> playerTeam, List<CombatModel.TurnAction> turnActions)
		{
			int nbPlayerActions = 0;
			for (int i = 0; i < turnActions.Count; ++i)
			{
				if ( turnActions[i].Type == CombatModel.ActionType.UnitSkill && turnActions[i].PlayerControlled)
				{
					nbPlayerActions++;
					for (int j = 0; j < playerTeam[turnActions[i].UnitIndex].StatsModel.Skills[turnActions[i].SkillIndex].Skill.Effects.Count; ++j)
					{
						for (int k = 0; k < playerTeam[turnActions[i].UnitIndex].StatsModel.Skills[turnActions[i].SkillIndex].Skill.Effects[j].ApplyStatusEffects.Count; ++k)
						{
							// Sits inside the status-effect loop, so an action only counts here
							// when its skill applies at least one status effect.
							if (turnActions[i].SkillIndex > 0)
							{
								return false;
							}
						}
					}
				}
			}
			return (nbPlayerActions != 0) ? true : false;
		}

		bool ShouldUseAoEAbilities( List<CharacterModel> playerTeam, int enemyWaveMaxSize)
		{
			// Example: with a threshold of 3, a wave of 2 enemies never produces the AoE hint.
			if (enemyWaveMaxSize < _aoeRequiredEnemyThreshold)
			{
				return false;
			}

			int nbAoEAbilities = 0;
			for (int i = 0; i < playerTeam.Count; ++i)
			{
				for (int j = 0; j < playerTeam[i].StatsModel.Skills.Count; ++j)
				{
					if (playerTeam[i].StatsModel.Skills[j].Skill.HasAnyOfPrimaryTargets( Model.Combat.PrimaryTargets.Enemy | Model.Combat.PrimaryTargets.EnemyTeam))
					{
						int nbTargets = playerTeam[i].StatsModel.Skills[j].Skill.GetMaxTargetCount();
						// A skill counts as AoE when it targets enemies and can hit more than one
						// target. int.MaxValue is excluded from the count.
						if (nbTargets > 1 && nbTargets < int.MaxValue)
						{
							nbAoEAbilities++;
						}
					}
				}
			}
			// The hint applies when the wave is large enough and nobody on the team has an AoE
			// skill.
			return (nbAoEAbilities == 0) ? true : false;
		}

		bool ShouldUseEnergyManipulation( List<CharacterModel> playerTeam)
		{
			// Two per-member flags, filled in the loop below and checked together afterwards.
			bool[] highEnergyCost = new bool[playerTeam.Count];
			bool[] energyManipulation = new bool[playerTeam.Count];
			for (int i = 0; i < playerTeam.Count; ++i)
			{
				int highEnergyCostSkillNb = 0;
				for (int j = 0; j < playerTeam[i].StatsModel.Skills.Count; ++j)
				{
					//ENERGY COST
					if (playerTeam[i].StatsModel.Skills[j].Skill.EnergyCost >= (FixedPoint)(long)_highEnergyCostSkillThreshold)
					{
						highEnergyCostSkillNb++;
					}

					//GRANTS ENERGY MANIPULATION
					for (int k = 0; k < playerTeam[i].StatsModel.Skills[j].Skill.Effects.Count; ++k)
					{
						for (int l = 0; l < playerTeam[i].StatsModel.Skills[j].Skill.Effects[k].ApplyStatusEffects.Count; ++l)
						{
							StatListEntry energyStatListEntry = playerTeam[i].StatsModel.Skills[j].Skill.Effects[k].ApplyStatusEffects[l].Stats.Find( StatName.Energy);
							if (energyStatListEntry != null)
							{
								if (energyStatListEntry.Op == Model.Character.StatOperator.Add)
								{
									// A skill adding Energy to the user's team returns false for
									// the whole team at once, while one adding Energy to the user
									// only marks that member.
									if (playerTeam[i].StatsModel.Skills[j].Skill.HasPrimaryTargets( Model.Combat.PrimaryTargets.UserTeam))
									{
										return false;
									}
									else if (playerTeam[i].StatsModel.Skills[j].Skill.HasPrimaryTargets( Model.Combat.PrimaryTargets.User))
									{
										energyManipulation[i] = true;
									}
								}
							}
						}
					}
				}

				// A member is high-cost when every one of its skills meets the threshold. A member
				// with no skills also gets true, since 0 equals a count of 0.
				highEnergyCost[i] = (highEnergyCostSkillNb == playerTeam[i].StatsModel.Skills.Count) ? true : false; 
			}

			// True when some member has only high-cost skills and no skill that gives itself
			// energy.
			for (int i = 0; i < highEnergyCost.Length; ++i)
			{
				if ( highEnergyCost[i] && !energyManipulation[i])
				{
					return true;
				}
			}
			return false;
		}

		string GetGenericTip( List<CharacterModel> _playerTeam, XpItemInventoryModel _xpInventory, MemoryInventoryModel _memoryInventory)
		{
			bool hasLevelableCharactersInTeam = HasLevelableCharactersInTeam( _playerTeam);
			// The XP hint needs three things at once: XP items owned, at least one the player can
			// afford, and a team member who can still level. Memories come next, then a plain
			// level-up hint.
			if (!_xpInventory.IsEmpty && HasAffordableXPItem( _xpInventory) && hasLevelableCharactersInTeam)
			{
				return "USE_XP";
			}
			else if (!_memoryInventory.IsEmpty)
			{
				return "USE_MEMORIES";
			}
			else if (hasLevelableCharactersInTeam)
			{
				return "LEVEL_UP";
			}
			else
			{
				return string.Empty;
			}
		}

		bool HasLevelableCharactersInTeam( List<CharacterModel> _playerTeam)
		{
			for (int i = 0; i < _playerTeam.Count; ++i)
			{
				if ( !_playerTeam[i].Progression.IsAtMaxLevel( SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager))
				{
					return true;
				}
			}
			return false;
		}

		bool HasAffordableXPItem( XpItemInventoryModel _xpInventory)
		{
			// The models are cast to an XpItemModel array. Each item is then looked up by Id in
			// the XpItemsList content to get its cash UpgradeCost.
			XpItemModel[] xpItems = _xpInventory.GetModels() as XpItemModel[];

			for (int i = 0; i < xpItems.Length; ++i)
			{
				XpItems itemData = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<XpItemsList>( "BinaryGed/XpItemsList").Find( item => item.Id == xpItems[i].Id);

				if (SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Cashier.CanAfford( CurrencyType.Cash, itemData.UpgradeCost))
				{
					return true;
				}
			}
			return false;
		}
	}
}
