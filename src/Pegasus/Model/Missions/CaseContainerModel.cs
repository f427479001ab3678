/*
 * Tracks which story cases the player has started, which one is selected, and which case files
 * could still be started. SelectCase creates or restarts a CaseProgressionModel and makes it
 * current, and GetCurrentCase looks it up again by that id. UpdateAvailableCases rebuilds the list
 * of not-yet-started case files from the story content, and NeedToUnlockNewCase reads both lists
 * to decide whether a new case should be offered.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using System;
using System.Collections.Generic;

namespace Pegasus.Model.Missions
{
  public class CaseContainerModel : Brivatec.Sdk.Model, IAnalyzable
  {
    public int CurrentCaseId
    {
      get;
      set;
    }

    public List<CaseProgressionModel> CurrentCases = new List<CaseProgressionModel>();
    public List<int> AvailableCaseIds = new List<int>();
    public RandomModel Random;

    public int Baseline;
    public CaseContainerModel() { }

    /// <summary>
    /// Only resets the selected case id; the time argument is not used.
    /// </summary>
    public void Init(long time)
    {
      CurrentCaseId = 0;
    }

    public CaseProgressionModel GetCurrentCase(IContentManager manager)
    {
      return GetCurrentCaseById(manager, CurrentCaseId);
    }

    public CaseProgressionModel GetCurrentCaseById(IContentManager manager, int caseId)
    {
      // Returns null when no started case has this id, including when CurrentCaseId is still 0
      // after Init.
      return CurrentCases.Find(c => c.CaseId == caseId);
    }

    /// <summary>
    /// Rebuilds the list from scratch each call: a case file is available when its route-1 story
    /// entry exists and no progression has been created for it yet.
    /// </summary>
    internal void UpdateAvailableCases(ModelCommandContext context, long time)
    {
      AvailableCaseIds.Clear();
      StoryMissionsList storyMissionsList = context.ContentManager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList");
      for(int i = 0; i < storyMissionsList.Count; i++)
      {
        if(storyMissionsList[i].Route == 1 && GetCurrentCaseById(context.ContentManager, storyMissionsList[i].CaseFile) == null)
          AvailableCaseIds.Add(storyMissionsList[i].CaseFile);
      }
    }

    /// <summary>
    /// Three outcomes: an unknown case is created at difficulty 0; a closed case restarts one
    /// difficulty higher; an open case is simply resumed. In every case it becomes the current
    /// case.
    /// </summary>
    internal void SelectCase(int selectedCaseId, ModelCommandContext context, CashierModel cashierModel)
    {
      CaseProgressionModel progression = CurrentCases.Find(c => c.CaseId == selectedCaseId);
      if(progression == null)
      {
        progression = context.ModelService.Create<CaseProgressionModel>();
        progression.Init(selectedCaseId, 0, context, cashierModel);
        CurrentCases.Add(progression);
      }
      else if(progression.CaseClosed)
      {
        progression.StartNextDifficulty(context, cashierModel);
      }
      CurrentCaseId = selectedCaseId;
    }

    public override Brivatec.Sdk.Model[] GetModels()
    {
      // Exposes the progression models as this model's children.
      return CurrentCases.ToArray();
    }

    /// <summary>
    /// True only when at least one case is started, at least one case file is still available, and
    /// no started case is open at difficulty 0. For example, one case closed at difficulty 0 plus
    /// two available ids gives true; one open difficulty-0 case gives false.
    /// </summary>
    public bool NeedToUnlockNewCase()
    {
      if(CurrentCases == null || CurrentCases.Count == 0)
        return false;
      if(AvailableCaseIds == null || AvailableCaseIds.Count == 0)
        return false;

      for(int i = 0; i < CurrentCases.Count; i++)
      {
        if(!CurrentCases[i].CaseClosed && CurrentCases[i].Difficulty == 0)
        {
          return false;
        }
      }

      return true;
    }

    public IEmitsRecords GetAnalyticsView()
    {
      return new CaseContainerModelAnalytics(this);
    }
  }
}
