/*
 * Holds one game-wide settings record as settable properties: starting amounts, per-level factors,
 * battle and mission limits, guild limits and similar values. List-valued settings are stored as
 * comma-separated strings and read through Get methods that split on commas not preceded by a
 * backslash. The string forms return raw tokens, and the integer forms map each token through
 * int.TryParse, so a bad token becomes 0. Nothing validates ranges or relations such as a Min
 * below its Max.
 */
namespace Pegasus.Model 
{
	using UnityEngine;


	using System.Collections.Generic;

	using Brivatec.Sdk;

	using Pegasus.Core;

	using System.Xml.Serialization;

	using System;




	//------------------------------

	//	-Config (Config)



	public class Config : IGedItem

	{

		public Config()
		{
		}


		#region Properties

		public bool Active

		{

			get;

			set;

		}

		public string Id

		{

			get;

			set;

		}

		public string DefaultPlayerName

		{ 

			get;

			set;

		}

		/// <summary>
		/// Stored as one comma-separated string that GetLanguages splits again on every call,
		/// creating a new array each time.
		/// </summary>
		public string Languages

		{ 

			get;

			set;

		}

		/// <summary>
		/// Returns raw tokens with spaces and backslashes kept. An empty Languages gives one empty
		/// string, and a null one throws when ToString is called.
		/// </summary>
		public string[] GetLanguages()

		{

			string languagesString = Languages.ToString();

			string[] languagesToken = System.Text.RegularExpressions.Regex.Split(languagesString, @"(?<!\\),");

			return languagesToken;
		}

		public int StartCash

		{

			get;

			set;

		}

		public int StartGold

		{

			get;

			set;

		}

		public int StartGachaA

		{

			get;

			set;

		}

		public int StartGachaB

		{

			get;

			set;

		}

		public int StartGachaC

		{

			get;

			set;

		}

		public int StartGachaD

		{

			get;

			set;

		}

		public int StartGas

		{

			get;

			set;

		}

		public int StartEvidences

		{

			get;

			set;

		}

		public string StartTeam

		{ 

			get;

			set;

		}

		/// <summary>
		/// Splits the same way as GetLanguages. Its length is not tied to GetStartTeamRarity or
		/// GetStartTeamLevel, because each method counts commas in its own string, so callers that
		/// pair them by index must compare lengths.
		/// </summary>
		public string[] GetStartTeam()

		{

			string startTeamString = StartTeam.ToString();

			string[] startTeamToken = System.Text.RegularExpressions.Regex.Split(startTeamString, @"(?<!\\),");

			return startTeamToken;
		}

		public string StartTeamRarity

		{ 

			get;

			set;

		}

		/// <summary>
		/// Unparsable or overflowing tokens become 0 rather than failing, so "2,abc,4" gives
		/// [2,0,4]. An empty StartTeamRarity gives [0].
		/// </summary>
		public int[] GetStartTeamRarity()

		{

			string rarityString = StartTeamRarity.ToString();

			string[] rarityToken = System.Text.RegularExpressions.Regex.Split(rarityString, @"(?<!\\),");

			int[] rarityArray = new int[rarityToken.Length];

			for (int i = 0; i < rarityToken.Length; i++)

			{

				int output;

				int.TryParse(rarityToken[i], out output);

				rarityArray[i] = output;

			}

			return rarityArray;
		}

		public string StartTeamLevel

		{ 

			get;

			set;

		}

		/// <summary>
		/// Works like GetStartTeamRarity but reads StartTeamLevel. int.TryParse accepts surrounding
		/// spaces, so " 10 , 20" gives [10,20].
		/// </summary>
		public int[] GetStartTeamLevel()

		{

			string levelString = StartTeamLevel.ToString();

			string[] levelToken = System.Text.RegularExpressions.Regex.Split(levelString, @"(?<!\\),");

			int[] levelArray = new int[levelToken.Length];

			for (int i = 0; i < levelToken.Length; i++)

			{

				int output;

				int.TryParse(levelToken[i], out output);

				levelArray[i] = output;

			}

			return levelArray;
		}

		public float PLevelHealth

		{

			get;

			set;

		}

		public float PLevelDefence

		{

			get;

			set;

		}

		public float PLevelMentalDefence

		{

			get;

			set;

		}

		public float PLevelAttack

		{

			get;

			set;

		}

		public float PLevelMentalPower

		{

			get;

			set;

		}

		public float PLevelSpeed

		{

			get;

			set;

		}

		public float PLevelCritical

		{

			get;

			set;

		}

		public float PLevelSkill

		{

			get;

			set;

		}

		public float PLevelMemory

		{

			get;

			set;

		}

		public int EasyBattleMin

		{

			get;

			set;

		}

		public int EasyBattleMax

		{

			get;

			set;

		}

		public int MediumBattleMin

		{

			get;

			set;

		}

		public int MediumBattleMax

		{

			get;

			set;

		}

		public int HardBattleMin

		{

			get;

			set;

		}

		public int HardBattleMax

		{

			get;

			set;

		}

		public int MissionLocations

		{

			get;

			set;

		}

		public int SoloLocationDurationMins

		{

			get;

			set;

		}

		public int TimedMissionExpirationMin

		{

			get;

			set;

		}

		public int TimedMissionExpirationNotification

		{

			get;

			set;

		}

		public int TimedMissionCooldown

		{

			get;

			set;

		}

		public int TimedMissionRushBaseCost

		{

			get;

			set;

		}

		/// <summary>
		/// A float, unlike the int TimedMissionRushBaseCost above, so fractional per-minute amounts
		/// can be stored.
		/// </summary>
		public float TimedMissionRushMinuteCost

		{

			get;

			set;

		}

		/// <summary>
		/// A CurrencyType enum, like GuildCreationCostType and LocationChallengeCurrencyType.
		/// EnergyRefillCostType below is a plain int, so the cost-type fields do not share one
		/// type.
		/// </summary>
		public CurrencyType TimedMissionRushCostType

		{

			get;

			set;

		}

		public int EnergyRefillCostType

		{

			get;

			set;

		}

		public int EnergyRefillCostAmount

		{

			get;

			set;

		}

		public int MinutesToEnergy

		{

			get;

			set;

		}

		public int CampaignTeamSizeMax

		{

			get;

			set;

		}

		/// <summary>
		/// A plain int with no range check, so nothing here keeps it within the hours of a day.
		/// </summary>
		public int DayStartOffsetHoursUTC

		{

			get;

			set;

		}

		public int MinutesToEvidence

		{

			get;

			set;

		}

		public int MaximumEvidencesTotal

		{

			get;

			set;

		}

		public int MaximumEvidencesPerLocation

		{

			get;

			set;

		}

		public string LeaderboardName

		{

			get;

			set;

		}

		public int BonusXPCase

		{

			get;

			set;

		}

		public int BonusXPCase2

		{

			get;

			set;

		}

		public int BonusXPCase3

		{

			get;

			set;

		}

		public int BonusXPCase4

		{

			get;

			set;

		}

		public int BonusXPGrind2

		{

			get;

			set;

		}

		public int BonusXPGrind3

		{

			get;

			set;

		}

		public int BonusXPDD2

		{

			get;

			set;

		}

		public int BonusXPDD3

		{

			get;

			set;

		}

		public int BonusXPDD4

		{

			get;

			set;

		}

		public int BonusXPDD5

		{

			get;

			set;

		}

		public float TestDefBase

		{

			get;

			set;

		}

		public float TestDef1

		{

			get;

			set;

		}

		public float TestDef2

		{

			get;

			set;

		}

		public int GuildMemberCap

		{

			get;

			set;

		}

		public int GuildNameMin

		{

			get;

			set;

		}

		public int GuildNameMax

		{

			get;

			set;

		}

		public int GuildDescMin

		{

			get;

			set;

		}

		public int GuildDescMax

		{

			get;

			set;

		}

		public CurrencyType GuildCreationCostType

		{

			get;

			set;

		}

		public int GuildCreationCost

		{

			get;

			set;

		}

		public int GuildInviteExpirationSecs

		{

			get;

			set;

		}

		public int MaxAgeOfConsumedRewards

		{

			get;

			set;

		}

		public int SessionTimeoutThresholdSecs

		{

			get;

			set;

		}

		public int CombatTurnClockMax

		{

			get;

			set;

		}

		public int CombatTurnClockTurn

		{

			get;

			set;

		}

		public string PlayerCharacters

		{ 

			get;

			set;

		}

		/// <summary>
		/// Returns the raw comma-split tokens of PlayerCharacters. An escaped comma stays in its
		/// token with its backslash, so "a\,b,c" gives "a\,b" and "c".
		/// </summary>
		public string[] GetPlayerCharacters()

		{

			string playerString = PlayerCharacters.ToString();

			string[] playerToken = System.Text.RegularExpressions.Regex.Split(playerString, @"(?<!\\),");

			return playerToken;
		}

		public int MaxMemoryLevel

		{

			get;

			set;

		}

		public string MemoryMilestoneLevels

		{ 

			get;

			set;

		}

		/// <summary>
		/// Token order is kept, with no sorting or de-duplication, so "5,3,5" gives [5,3,5]. A
		/// trailing comma, as in "5,10,", adds a final 0.
		/// </summary>
		public int[] GetMemoryMilestoneLevels()

		{

			string levelString = MemoryMilestoneLevels.ToString();

			string[] levelToken = System.Text.RegularExpressions.Regex.Split(levelString, @"(?<!\\),");

			int[] levelArray = new int[levelToken.Length];

			for (int i = 0; i < levelToken.Length; i++)

			{

				int output;

				int.TryParse(levelToken[i], out output);

				levelArray[i] = output;

			}

			return levelArray;
		}

		public int GuildCharacterRarityToNotify

		{

			get;

			set;

		}

		public int MaxGuildMatesPerLocation

		{

			get;

			set;

		}

		public int PlayerInfoDiscoveryUpdateFrequencySecs

		{

			get;

			set;

		}

		public int PlayerInfoDiscoveryMinLastOnlineDeltaSecs

		{

			get;

			set;

		}

		public int MaxNumberOfConsumedRewardsToKeep

		{

			get;

			set;

		}

		public int MaxFTUEMissionsInLocation

		{

			get;

			set;

		}

		public int EscalationsMaxPopNoGuild

		{

			get;

			set;

		}

		public int EscalationsMinPop

		{

			get;

			set;

		}

		public int EscalationsMaxPopWithGuild

		{

			get;

			set;

		}

		public int EscalationChance

		{

			get;

			set;

		}

		public int EscalationCumulativeChance

		{

			get;

			set;

		}

		public int HVTExpiryMinutes

		{

			get;

			set;

		}

		public string HVTHealthMultiplier

		{ 

			get;

			set;

		}

		/// <summary>
		/// Parses into integers, so a decimal token such as "1.5" fails int.TryParse and becomes 0,
		/// while "2,3" gives [2,3].
		/// </summary>
		public int[] GetHVTHealthMultiplier()

		{

			string multiplierString = HVTHealthMultiplier.ToString();

			string[] multiplierToken = System.Text.RegularExpressions.Regex.Split(multiplierString, @"(?<!\\),");

			int[] multiplierArray = new int[multiplierToken.Length];

			for (int i = 0; i < multiplierToken.Length; i++)

			{

				int output;

				int.TryParse(multiplierToken[i], out output);

				multiplierArray[i] = output;

			}

			return multiplierArray;
		}

		public string HVTHealthMultiplierSpread

		{ 

			get;

			set;

		}

		/// <summary>
		/// Parsed the same way as GetHVTHealthMultiplier but from its own string, so its length can
		/// differ from that array's length.
		/// </summary>
		public int[] GetHVTHealthMultiplierSpread()

		{

			string spreadString = HVTHealthMultiplierSpread.ToString();

			string[] spreadToken = System.Text.RegularExpressions.Regex.Split(spreadString, @"(?<!\\),");

			int[] spreadArray = new int[spreadToken.Length];

			for (int i = 0; i < spreadToken.Length; i++)

			{

				int output;

				int.TryParse(spreadToken[i], out output);

				spreadArray[i] = output;

			}

			return spreadArray;
		}

		public string HVTDamageMultiplier

		{ 

			get;

			set;

		}

		/// <summary>
		/// Parses HVTDamageMultiplier the same way. Negative tokens such as "-1" are kept, because
		/// int.TryParse accepts a leading sign.
		/// </summary>
		public int[] GetHVTDamageMultiplier()

		{

			string damageString = HVTDamageMultiplier.ToString();

			string[] damageToken = System.Text.RegularExpressions.Regex.Split(damageString, @"(?<!\\),");

			int[] damageArray = new int[damageToken.Length];

			for (int i = 0; i < damageToken.Length; i++)

			{

				int output;

				int.TryParse(damageToken[i], out output);

				damageArray[i] = output;

			}

			return damageArray;
		}

		public int HVTBattleTimeLimitSecs

		{

			get;

			set;

		}

		public int HVTBattleTurnLimit

		{

			get;

			set;

		}

		public float FTUEMultiStepTimingSecs

		{

			get;

			set;

		}

		public int LocationChallengeIntervalInMins

		{

			get;

			set;

		}

		public CurrencyType LocationChallengeCurrencyType

		{

			get;

			set;

		}

		public int LocationChallengeContinuePrice

		{

			get;

			set;

		}

		public int SpeedPercentRange

		{

			get;

			set;

		}

		/// <summary>
		/// A long rather than an int, so it can hold values beyond int's limit of about 2.1
		/// billion.
		/// </summary>
		public long TermsUpdatedTimestamp

		{

			get;

			set;

		}

		public int MarkedForDeletionGracePeriodDays

		{

			get;

			set;

		}

		public string FirstRetirementCharacterId

		{

			get;

			set;

		}
		#endregion
	}

	/// <summary>
	/// Lets a List&lt;Config&gt; be passed wherever IBrivatecSerializable is required. The copy
	/// constructor shares the records.
	/// </summary>
	public class ConfigList : List<Config>, IBrivatecSerializable

	{

		public ConfigList() : base() {}

		public ConfigList(List<Config> subject ) : base( subject ) {}

	}

}
