/*
 * Holds one player's progress through a story case: which route and mission they are on, how much
 * intel they have gathered toward revealing the next target, which targets are revealed per route,
 * and the reward prepared for the next win. Init sets up the first mission and pulls its reward;
 * AddIntel fills the intel bar and reveals the target when full; CompleteCombat grants the
 * prepared reward, advances the mission or closes the case, and prepares the next reward.
 * SelectRoute switches routes while keeping a snapshot of the old one, and StartNextDifficulty
 * replays a closed case harder. Most content lookups match story, battle and special-moment
 * entries by case id, route and 1-based mission id.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using System.Collections.Generic;

namespace Pegasus.Model.Missions
{
  /// <summary>
  /// Record of one won mission, kept in CompletedMissions in the order they were won.
  /// </summary>
  public class CompletedStoryMission
  {
    public string TargetId;
    public SuspectConclusion Conclusion;

    public CompletedStoryMission() { }
  }

  public class CaseProgressionModel : Brivatec.Sdk.Model, IAnalyzable
  {
    public enum CaseStatus
    {
      None = 0,
      JustGotFullIntel = 1,
      MissionJustCompleted = 2
    }

    /// <summary>
    /// Difficulties run 0 to 3; StartNextDifficulty stops at this value.
    /// </summary>
    public const int MaxDifficulty = 3;

    public int CaseId
    {
      get;
      set;
    }

    public int Difficulty
    {
      get;
      set;
    }

    /// <summary>
    /// 1-based; target, intel, report and conclusion arrays are indexed by CurrentMissionId - 1.
    /// </summary>
    public int CurrentMissionId
    {
      get;
      set;
    }

    public int CurrentSpecialMomentId;
    public string CurrentMissionMapLocationId
    {
      get;
      set;
    }

    /// <summary>
    /// Keyed by route; each list holds zero-based target indices revealed on that route. Entries
    /// for routes left by SelectRoute stay in the dictionary.
    /// </summary>
    public Dictionary<int, List<int>> RevealedTargets = new Dictionary<int, List<int>>();
    /// <summary>
    /// -1 means nothing was revealed since Init.
    /// </summary>
    public int TargetIdJustRevealed
    {
      get;
      set;
    }

    public List<CompletedStoryMission> CompletedMissions = new List<CompletedStoryMission>();
    public List<string> Report = new List<string>();
    /// <summary>
    /// Reward already pulled for the current mission; CompleteCombat hands it to the player.
    /// </summary>
    public RewardEntry Reward;
    public RewardEntry PreviousReward;

    public RandomModel Random;

    public int MapTargetCoordinateX
    {
      get;
      set;
    }

    public int MapTargetCoordinateY
    {
      get;
      set;
    }

    /// <summary>
    /// Progress toward the current mission's intel requirement; reset to 0 after each won combat.
    /// </summary>
    public int Intel;

    public int Route;
    public bool SpecialMomentActivated;

    public bool CaseClosed;
    public bool RetirementSelected;
    public bool MainTargetAvailable;
    public CaseProgressionModel.CaseStatus Status
    {
      get;
      set;
    }

    /// <summary>
    /// PreviousRoute is -1 until SelectRoute switches route, and Init puts it back to -1.
    /// </summary>
    public bool NewRouteSelected
    {
      get
      {
        return this.PreviousRoute != -1;
      }
    }

    public int PreviousRoute
    {
      get;
      set;
    }

    public int PreviousRouteCurrentMissionId
    {
      get;
      set;
    }

    public List<string> PreviousRouteRemainingTargets;
    public List<int> PreviousRouteRevealedTargets;

    /// <summary>
    /// Route must be set before AddTargetsRevealedAsStart, which writes to RevealedTargets[Route];
    /// that call uses Dictionary.Add, so the route's key must not already exist. The random seed
    /// truncates the time to int and XORs it with the case id, since an int's hash code is its own
    /// value. Reward is cleared before UpdateReward, so PreviousReward also ends up null.
    /// </summary>
    public void Init(int selectedCaseId, int difficulty, ModelCommandContext context, CashierModel cashier)
    {
      CaseId = selectedCaseId;
      Difficulty = difficulty;
      CurrentMissionId = 1;
      CurrentMissionMapLocationId = string.Empty;
      Route = 1;
      Intel = 0;
      AddTargetsRevealedAsStart(Route, context.ContentManager);

      CurrentSpecialMomentId = 1;
      Random = new RandomModel((int)context.Time ^ selectedCaseId.GetHashCode());
      SpecialMomentActivated = false;

      CaseClosed = false;
      RetirementSelected = false;
      PreviousRoute = -1;
      Status = CaseStatus.None;
      TargetIdJustRevealed = -1;
      MapTargetCoordinateX = 0;
      MapTargetCoordinateY = 0;

      if(CompletedMissions != null)
      {
        CompletedMissions.Clear();
      }
      if(Report != null)
      {
        Report.Clear();
      }
      Reward = null;
      PreviousReward = null;
      UpdateReward(context, cashier);
    }

    /// <summary>
    /// Returns null when no special moment matches this case and mission.
    /// </summary>
    internal SpecialMoments GetActiveSpecialMoment(IContentManager manager)
    {
      return manager.GetContent<SpecialMomentsList>("BinaryGed/SpecialMomentsList").Find(moment => { return moment.CaseFile.Equals(CaseId) && moment.MissionId.Equals(CurrentMissionId); });
    }

    /// <summary>
    /// Collects both post- and pre-narrative ids of every battle in the previous mission, post ids
    /// first per battle.
    /// </summary>
    internal List<int> GetAllowedNarrativeIdsForPreviousMission(IContentManager manager)
    {
      List<int> ids = new List<int>();
      List<StoryBattles> previousMission = GetPreviousMission(manager);
      for(int i = 0; i < previousMission.Count; i++)
      {
        ids.AddRange(previousMission[i].GetNarrativeIDPost());
        ids.AddRange(previousMission[i].GetNarrativeIDPre());
      }
      return ids;
    }

    /// <summary>
    /// Does nothing once the case is closed or the bar is already full. Overflow is capped: with a
    /// requirement of 10, Intel 7 and amount 5, Intel becomes 10, the report line is added, the
    /// target is revealed and Status becomes JustGotFullIntel; with amount 2 Intel just becomes 9.
    /// When the requirement is 0, Intel 0 already equals it and the call returns early.
    /// </summary>
    public void AddIntel(IContentManager manager, int amount)
    {
      if(!CaseClosed)
      {
        StoryMissions mission = manager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList").Find(a => a.CaseFile.Equals(CaseId) && a.Route.Equals(Route));

        int intelRequirement = GetNextIntelRequirement(manager);
        if(Intel == intelRequirement)
          return;

        if(amount + Intel >= intelRequirement)
        {
          Intel = intelRequirement;
          AddToReport(mission.GetAddToCasefileIntelGain());
          RevealTarget(manager, mission);
          Status = CaseStatus.JustGotFullIntel;
        }
        else
        {
          Intel += amount;
        }
      }
    }

    /// <summary>
    /// The revealed index is the current mission's zero-based position, and it is added only once.
    /// The map location comes from the story entry when set; otherwise it is drawn with this case's
    /// Random from the matching map locations.
    /// </summary>
    private void RevealTarget(IContentManager manager, StoryMissions mission)
    {
      int targetId = CurrentMissionId - 1;
      if(!RevealedTargets[Route].Contains(targetId))
      {
        TargetIdJustRevealed = targetId;
        RevealedTargets[Route].Add(targetId);
      }

      if(!string.IsNullOrEmpty(mission.TargetLocationID))
      {
        CurrentMissionMapLocationId = mission.TargetLocationID;
      }
      else
      {
        List<MapLocations> locations = manager.GetContent<MapLocationsList>("BinaryGed/MapLocationsList").FindAll(location =>
        {
          return !location.LockedAtStart && location.LocationType == MapLocationType.Location || location.LocationType == MapLocationType.Start;
        });

        CurrentMissionMapLocationId = Random.GetRandomElement(locations.ToArray()).Id;
      }
    }

    /// <summary>
    /// Scans this mission's special moments from CurrentSpecialMomentId - 1 and fires the first
    /// whose positive trigger Intel has strictly exceeded. Once SpecialMomentActivated is true it
    /// returns false on every later call until Init resets the flag.
    /// </summary>
    public bool ActivateSpecialMoment(IContentManager manager)
    {
      List<SpecialMoments> moments = manager.GetContent<SpecialMomentsList>("BinaryGed/SpecialMomentsList").FindAll(a => a.CaseFile.Equals(CaseId) && a.MissionId.Equals(CurrentMissionId));
      for(int i = CurrentSpecialMomentId - 1; i < moments.Count; i++)
      {
        if(moments[i].IntelTrigger > 0 && Intel > moments[i].IntelTrigger && !SpecialMomentActivated)
        {
          SpecialMomentActivated = true;
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Choosing the route already in use does nothing. Otherwise the old route's mission id,
    /// remaining targets and a copy of its revealed list are saved, the mission restarts at 1, and
    /// any earlier entry for the new route is removed so AddTargetsRevealedAsStart can add it
    /// fresh; Route is set first because that helper writes through Route.
    /// </summary>
    public void SelectRoute(int routeId, IContentManager manager)
    {
      if(Route != routeId)
      {
        PreviousRoute = Route;
        PreviousRouteCurrentMissionId = CurrentMissionId;
        PreviousRouteRemainingTargets = GetRemainingTargetIds(manager);
        PreviousRouteRevealedTargets = new List<int>();
        for(int i = 0; i < RevealedTargets[PreviousRoute].Count; i++)
        {
          PreviousRouteRevealedTargets.Add(RevealedTargets[PreviousRoute][i]);
        }
        CurrentMissionId = 1;
        Route = routeId;
        RevealedTargets.Remove(routeId);
        AddTargetsRevealedAsStart(routeId, manager);
      }
    }

    /// <summary>
    /// Reveals, at the start of a route, the index of every non-empty displayed target of the
    /// current mission definition. For example, displayed ids of "a", "" and "c" reveal indices 0
    /// and 2.
    /// </summary>
    private void AddTargetsRevealedAsStart(int routeId, IContentManager manager)
    {
      string[] revealedTargetsAtStart = GetCurrentMissionDefinition(manager).GetDisplayedTargetIds();
      RevealedTargets.Add(routeId, new List<int>());
      for(int i = 0; i < revealedTargetsAtStart.Length; i++)
      {
        if(!string.IsNullOrEmpty(revealedTargetsAtStart[i]))
        {
          RevealedTargets[Route].Add(i);
        }
      }
    }

    /// <summary>
    /// Lists targets from the current one to the end; for three targets on mission 2 this gives the
    /// second and third. Empty once the case is closed.
    /// </summary>
    public List<string> GetRemainingTargetIds(IContentManager manager)
    {
      List<string> remainingTargetIds = new List<string>();
      if(CaseClosed)
        return remainingTargetIds;

      StoryMissions currentMission = GetCurrentMissionDefinition(manager);
      string[] currentTargetIds = currentMission.GetTargetIds();
      for(int i = CurrentMissionId - 1; i < currentTargetIds.Length; i++)
      {
        remainingTargetIds.Add(currentTargetIds[i]);
      }
      return remainingTargetIds;
    }

    /// <summary>
    /// Null when the case is closed or the mission id runs past the target list.
    /// </summary>
    public string GetCurrentTarget(IContentManager manager)
    {
      if(CaseClosed)
        return null;

      StoryMissions mission = GetCurrentMissionDefinition(manager);
      string[] targetIds = mission.GetTargetIds();
      if(CurrentMissionId - 1 < targetIds.Length)
        return targetIds[CurrentMissionId - 1];

      return null;
    }

    public StoryMissions GetCurrentMissionDefinition(IContentManager manager)
    {
      return manager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList").Find(s => { return s.CaseFile == CaseId && s.Route == Route; });
    }

    public StoryMissions GetMissionDefinition(IContentManager manager, int caseId, int route)
    {
      return manager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList").Find(s => { return s.CaseFile == caseId && s.Route == route; });
    }

    /// <summary>
    /// Reads the intel amount for the current mission; returns 0 when the mission id is past the
    /// end of the array, e.g. mission 4 with three amounts.
    /// </summary>
    public int GetNextIntelRequirement(IContentManager manager)
    {
      StoryMissions mission = manager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList").Find(a => a.CaseFile.Equals(CaseId) && a.Route.Equals(Route));
      if(CurrentMissionId - 1 > mission.GetIntelAmount().Length - 1)
        return 0;

      return mission.GetIntelAmount()[CurrentMissionId - 1];
    }

    /// <summary>
    /// Charges the cost of the first battle of the current mission, at the case's difficulty, in
    /// that battle's currency.
    /// </summary>
    public void PayForMission(ModelCommandContext context, CashierModel cashier)
    {
      StoryBattles battle = GetCurrentMission(context.ContentManager)[0];
      cashier.Pay(battle.CostType, GetCost(battle, Difficulty), CurrencyTarget.CampaignMissionStart, context.Time);
    }

    public List<StoryBattles> GetCurrentMission(IContentManager manager)
    {
      return manager.GetContent<StoryBattlesList>("BinaryGed/StoryBattlesList").FindAll(a => a.CaseFile.Equals(CaseId) && a.MissionId.Equals(CurrentMissionId) && a.Route == Route);
    }

    /// <summary>
    /// When the case is closed CurrentMissionId was not advanced, so the +1 makes this the last won
    /// mission; for an open case on mission 3 it looks up mission 2.
    /// </summary>
    public List<StoryBattles> GetPreviousMission(IContentManager manager)
    {
      return manager.GetContent<StoryBattlesList>("BinaryGed/StoryBattlesList").FindAll(
        a => a.CaseFile.Equals(CaseId) && a.MissionId == CurrentMissionId - 1 + (CaseClosed ? 1 : 0) && a.Route == Route);
    }

    public List<StoryBattles> GetNextMission(IContentManager manager)
    {
      return manager.GetContent<StoryBattlesList>("BinaryGed/StoryBattlesList").FindAll(a => a.CaseFile.Equals(CaseId) && a.MissionId == CurrentMissionId + 1 && a.Route == Route);
    }

    /// <summary>
    /// This and the following per-difficulty getters map difficulty 1, 2, 3 to the Diff2, Diff3,
    /// Diff4 columns; 0 and any other value use Diff1.
    /// </summary>
    public int[] GetEnemyRarity(StoryBattles storyBattle, int difficulty)
    {
      switch(difficulty)
      {
        case 1:
          return storyBattle.GetEnemyRarityDiff2();
        case 2:
          return storyBattle.GetEnemyRarityDiff3();
        case 3:
          return storyBattle.GetEnemyRarityDiff4();
        default:
          return storyBattle.GetEnemyRarityDiff1();
      }
    }

    public int[] GetSyntheticEnemyRarity(StoryBattles storyBattle)
    {
      return storyBattle.GetSyntheticEnemyRarityDiff1();
    }

    public int[] GetEnemyLevel(StoryBattles storyBattle, int difficulty)
    {
      switch(difficulty)
      {
        case 1:
          return storyBattle.GetEnemyLevelDiff2();
        case 2:
          return storyBattle.GetEnemyLevelDiff3();
        case 3:
          return storyBattle.GetEnemyLevelDiff4();
        default:
          return storyBattle.GetEnemyLevelDiff1();
      }
    }

    public int[] GetSyntheticEnemyLevel(StoryBattles storyBattle)
    {
      return storyBattle.GetSyntheticEnemyLevelDiff1();
    }

    public int GetCost(StoryBattles storyBattle, int difficulty)
    {
      switch(difficulty)
      {
        case 1:
          return storyBattle.CostDiff2;
        case 2:
          return storyBattle.CostDiff3;
        case 3:
          return storyBattle.CostDiff4;
        default:
          return storyBattle.CostDiff1;
      }
    }

    public int GetRewardNumberPulls(StoryBattles storyBattle, int difficulty)
    {
      switch(difficulty)
      {
        case 1:
          return storyBattle.NumberofPullsDiff2;
        case 2:
          return storyBattle.NumberofPullsDiff3;
        case 3:
          return storyBattle.NumberofPullsDiff4;
        default:
          return storyBattle.NumberofPullsDiff1;
      }
    }

    public string GetRewardBox(StoryBattles storyBattle, int difficulty)
    {
      switch(difficulty)
      {
        case 1:
          return storyBattle.RewardBoxDiff2;
        case 2:
          return storyBattle.RewardBoxDiff3;
        case 3:
          return storyBattle.RewardBoxDiff4;
        default:
          return storyBattle.RewardBoxDiff1;
      }
    }

    public List<StoryBattles> GetAllBattles(IContentManager manager)
    {
      return manager.GetContent<StoryBattlesList>("BinaryGed/StoryBattlesList").FindAll(a => a.CaseFile.Equals(CaseId));
    }

    /// <summary>
    /// Element 0 of the first battle's rarity and level arrays is read as the boss or target value.
    /// </summary>
    public int GetCurrentBossRarity(IContentManager manager)
    {
      return GetEnemyRarity(GetCurrentMission(manager)[0], Difficulty)[0];
    }

    public int GetTargetLevel(IContentManager manager)
    {
      return GetEnemyLevel(GetCurrentMission(manager)[0], Difficulty)[0];
    }

    /// <summary>
    /// Moves the current reward to PreviousReward, then pulls a reward box for each battle of the
    /// current mission that has one; when several battles have a box, the last pull is kept.
    /// </summary>
    private void UpdateReward(ModelCommandContext context, CashierModel cashier)
    {
      PreviousReward = Reward;
      List<StoryBattles> battles = GetCurrentMission(context.ContentManager);
      for(int i = 0; i < battles.Count; i++)
      {
        string box = GetRewardBox(battles[i], Difficulty);
        if(!string.IsNullOrEmpty(box))
          Reward = cashier.PullGachabox(box, context, CurrencySource.SoloMission, RewardSource.SoloMission, GetRewardNumberPulls(battles[i], Difficulty), 0, false, 0);
      }
    }

    /// <summary>
    /// A loss changes nothing and returns 0. A win grants the prepared reward, records the target
    /// and conclusion, and then either closes the case when this was the last target or advances
    /// the mission. For three targets, winning mission 2 moves to mission 3 and reveals its target
    /// at once. The next reward is then pulled for whatever mission is now current, so
    /// GetRewardEntry returns the reward just granted. The XP bonus always comes from the entry
    /// whose Difficulty is 1, whatever this case's Difficulty is.
    /// </summary>
    public int CompleteCombat(bool victory, ModelCommandContext context, CashierModel cashier)
    {
      if(!victory)
        return 0; // No bonus xp for lost combat

      cashier.GiveRewardEntryToPlayer(Reward.Id, context);

      StoryMissions currentSuspect = GetCurrentMissionDefinition(context.ContentManager);
      BattleXPBonusList battleXpBonuses = context.ContentManager.GetContent<BattleXPBonusList>("BinaryGed/BattleXPBonusList");
      BattleXPBonus battleXpBonus = battleXpBonuses.Find((bonus) => { return bonus.Difficulty == 1; });

      if(CompletedMissions == null)
      {
        CompletedMissions = new List<CompletedStoryMission>();
      }

      StoryMissions mission = GetCurrentMissionDefinition(context.ContentManager);
      CompletedStoryMission completed = new CompletedStoryMission
      {
        TargetId = mission.GetTargetIds()[CurrentMissionId - 1],
        Conclusion = (SuspectConclusion)mission.GetSuspectConclusion()[CurrentMissionId - 1]
      };

      AddToReport(currentSuspect.GetAddToCasefilePostBattle());
      CompletedMissions.Add(completed);
      CurrentMissionMapLocationId = null;
      if(CurrentMissionId == currentSuspect.GetTargetIds().Length)
      {
        CaseClosed = true;
      }
      else
      {
        CurrentMissionId++;
        if(CurrentMissionId == currentSuspect.GetTargetIds().Length)
        {
          RevealTarget(context.ContentManager, currentSuspect);
        }
      }

      UpdateReward(context, cashier);

      MapTargetCoordinateX = 0;
      MapTargetCoordinateY = 0;
      Status = CaseStatus.MissionJustCompleted;
      Intel = 0;
      return battleXpBonus.BonusXPCase;
    }

    /// <summary>
    /// Restarts the case at the next difficulty on the current route; all route entries are cleared
    /// first so Init can add route 1 again.
    /// </summary>
    public void StartNextDifficulty(ModelCommandContext context, CashierModel cashierModel)
    {
      if(Difficulty >= MaxDifficulty)
        return;

      if(RevealedTargets.ContainsKey(Route))
      {
        RevealedTargets.Clear();
      }

      Init(CaseId, Difficulty + 1, context, cashierModel);
    }

    /// <summary>
    /// Adds the report line for the current mission, skipping it when the array has no entry at
    /// that index.
    /// </summary>
    public void AddToReport(string[] possibleReports)
    {
      if(Report == null)
        Report = new List<string>();

      if(CurrentMissionId - 1 < possibleReports.Length)
        Report.Add(possibleReports[CurrentMissionId - 1]);
    }

    public List<RewardItem> GetRewardItems()
    {
      return Reward.RewardItems;
    }

    /// <summary>
    /// Holds the reward granted by the last won combat, since UpdateReward moved it here.
    /// </summary>
    public RewardEntry GetRewardEntry()
    {
      return PreviousReward;
    }

    public IEmitsRecords GetAnalyticsView()
    {
      return new CaseProgressionModelAnalytics(this);
    }
  }
}
