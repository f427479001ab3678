/*
 * Runs the retirement cutscene and records whether the player chose to retire or spare. Update
 * waits for the case container and FTUE models, then pauses the prequel timeline at _dialogTime to
 * show a dialogue whose close resumes it. It also watches the retire and save timelines for their
 * end. ShowPrequelDialog, working from either the FTUE step or the closed case's latest story
 * battle, also looks up the two follow-up pages. RetirementDone later executes
 * SelectRetirementConclusionCommand, shows the page for the chosen outcome and then the case
 * completed popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model;
using Pegasus.Model.Missions;
using Pegasus.Model.FirstTimeUserExperience;
using Pegasus.UX.Popup;
using Pegasus.UX;

namespace Pegasus.Story
{
    public class RetirementController : MonoBehaviour
    {
        [SerializeField] private PlayableDirector _directorSave = default;
        [SerializeField] private PlayableDirector _directorRetire = default;
        [SerializeField] private PlayableDirector _directorPrequel = default;

        [SerializeField] private GameObject _retireButton = default;
        [SerializeField] private GameObject _saveButton = default;
        [SerializeField] private float _dialogTime = default;

        private AsyncOperation _sceneLoading;
        /// <summary>
        /// Set once a conclusion is recorded; Update then returns early, so RetirementDone runs
        /// only once.
        /// </summary>
        private bool _done = false;
        private bool _prequelDialogShown = false;
        private CaseContainerModel _caseContainerModel;
        private FTUEModel _ftueModel;
        /// <summary>
        /// Dialogue pages for the retire and spare endings, filled from the two narrative choices
        /// when the prequel dialogue opens.
        /// </summary>
        private int _narrativeIdRetire;
        private int _narrativeIdSpare;
        private bool _selectedRetired;
        /// <summary>
        /// Marks that the FTUE branch was taken, so RetirementDone also reports completion and
        /// advances the FTUE step.
        /// </summary>
        private bool _isFTUERetirementScene;

        private void Start()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<LoadingScreen>(null);

            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.CaseContainerDynamic, (CaseContainerModel model) =>
            {
                _caseContainerModel = model;
            });

            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.FTUEModelDynamic, (FTUEModel model) =>
            {
                _ftueModel = model;
            });

            _isFTUERetirementScene = false;
        }

        private void Update()
        {
            // Nothing runs until both model subscriptions have delivered, since every step below
            // reads these models.
            if (_caseContainerModel == null || _ftueModel == null)
            {
                return;
            }

            if (_done)
                return;

            // Fires on the first frame the prequel reaches _dialogTime; _prequelDialogShown blocks
            // repeats while the timeline is paused.
            if (_directorPrequel.time >= _dialogTime && !_prequelDialogShown)
            {
                ShowPrequelDialog();
            }

            // Uses exact equality, so this triggers only on a frame where the director's time sits
            // exactly at its duration.
            if (_directorRetire.time == _directorRetire.duration)
            {
                RetirementDone(true);
            }

            if (_directorSave.time == _directorSave.duration)
            {
                RetirementDone(false);
            }
        }

        private void ShowPrequelDialog()
        {
            _prequelDialogShown = true;
            // Stays paused until the dialogue closes and ProceedToRetirement resumes it.
            _directorPrequel.Pause();

            if (SingletonMonoBehaviour<FTUEManager>.Instance.ShouldShowRetirementScene())
            {
                _isFTUERetirementScene = true;
                ShowFTUERetirementSequence();
            } 
            else
            {
                CaseProgressionModel caseProgressionModel = _caseContainerModel.GetCurrentCase(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

                // Only a closed case whose retirement has not been chosen yet opens the dialogue
                // here.
                if (caseProgressionModel != null && caseProgressionModel.CaseClosed && !caseProgressionModel.RetirementSelected)
                {
                    List<StoryBattles> storyBattlesList = caseProgressionModel.GetPreviousMission(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
                    StoryBattles storyBattles = null;

                    // Picks the battle with the highest WaveId; among equal WaveIds the first one
                    // stays.
                    for (int i = 0; i < storyBattlesList.Count; i++)
                    {
                        if (storyBattles == null || storyBattlesList[i].WaveId > storyBattles.WaveId)
                            storyBattles = storyBattlesList[i];
                    }

                    var momentIds = storyBattles.GetMomentIDPost();
                    var narrativeIds = storyBattles.GetNarrativeIDPost();
                    int selectedId = 0;

                    // Moment id 4 opens the retirement dialogue for the matching narrative id. For
                    // example, momentIds {1, 4} with narrativeIds {10, 20} opens dialogue 20 and
                    // sets selectedId to 20. With several 4s, each opens a popup and the last id
                    // is kept.
                    for (int i = 0; i < momentIds.Length; i++)
                    {
                        switch (momentIds[i])
                        {
                            case 4: // always show retirement statement
                                int id = narrativeIds[i];
                                selectedId = id;
                                SingletonMonoBehaviour<PopupManager>.Instance.Open<DialoguePopup>(PopupManager.OpenFlags.Additive, popup =>
                                    popup.Init(id, () => ProceedToRetirement())
                                );
                                break;
                            default:
                                break;
                        }
                    }

                    // Choices of the selected narrative, kept in list order: the first is the
                    // retire page and the second the spare page, and any count other than two
                    // throws.
                    List<Narrative> narratives = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<NarrativeList>("BinaryGed/NarrativeList").FindAll(n => n.NarrativeId == selectedId && n.Choice > 0);

                    if (narratives.Count == 2)
                    {
                        _narrativeIdRetire = narratives[0].TurnToPage;
                        _narrativeIdSpare = narratives[1].TurnToPage;
                    }
                    else
                    {
                        throw new Exception("No choice found for narrative ID: " + selectedId);
                    }
                }
            }
        }

        private void ShowFTUERetirementSequence()
        {
            int narrativeId = SingletonMonoBehaviour<FTUEManager>.Instance.CurrentFTUEStep.NarrativeID;

            SingletonMonoBehaviour<PopupManager>.Instance.Open<DialoguePopup>(PopupManager.OpenFlags.Additive, popup =>
                popup.Init(narrativeId, () => ProceedToRetirement())
            );

            // Same lookup as the story branch: two choices are required, and the first is taken as
            // retire and the second as spare.
            List<Narrative> narratives = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager.GetContent<NarrativeList>("BinaryGed/NarrativeList").FindAll(n => n.NarrativeId == narrativeId && n.Choice > 0);

            if (narratives.Count == 2)
            {
                _narrativeIdRetire = narratives[0].TurnToPage;
                _narrativeIdSpare = narratives[1].TurnToPage;
            }
            else
            {
                throw new Exception("No choice found for narrative ID: " + narrativeId);
            }
        }

        /// <summary>
        /// Resumes the prequel paused in ShowPrequelDialog; each retirement dialogue calls it when
        /// closed.
        /// </summary>
        private void ProceedToRetirement()
        {
            _directorPrequel.Play();
        }

        private void RetirementDone(bool retired)
        {
            _selectedRetired = retired;

            // The flag is true when the retire timeline ended and false when the save timeline
            // ended.
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new SelectRetirementConclusionCommand(_caseContainerModel, _ftueModel, _selectedRetired));

            if (_isFTUERetirementScene)
            {
                // Skipped in offline mode; the FTUE step still advances.
                if (!BuildConfiguration.Active.OfflineMode)
                {
                    SingletonMonoBehaviour<GameManager>.Instance.SecondaryAuthenticatorController.ReportFTUERetirementCompleted();
                }
                SingletonMonoBehaviour<FTUEManager>.Instance.SetCurrentFTUEStep(_ftueModel.GetNextFTUEStep());
            }

            _done = true;

            // Shows the page for the chosen ending, then the case completed popup once that
            // dialogue closes.
            SingletonMonoBehaviour<PopupManager>.Instance.Open<DialoguePopup>(PopupManager.OpenFlags.Additive, popup =>
                popup.Init(retired ? _narrativeIdRetire : _narrativeIdSpare, () => ShowCaseCompletedScreen())
            );

        }

        private void ShowCaseCompletedScreen()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Open<CaseCompletedPopup>(PopupManager.OpenFlags.Additive, null);
        }
    }
}
