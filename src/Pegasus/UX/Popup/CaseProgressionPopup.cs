/*
 * Displays one case's progression: intel toward the next requirement, the chain of completed and
 * remaining targets, a detailed view of one target, and buttons that depend on whether the case is
 * closed, current, or has enough intel. OnOpen loads the location, solo-clue and case-container
 * models and passes the current case to SetCase. SetCase rebuilds the pooled target list, then
 * picks at most one staged animation sequence from the case status. Each sequence is a chain of
 * coroutines that wait for an Animator state to finish, and most paths end by resetting the case
 * status to None. Buttons run commands that select a case or difficulty, then call OnOpen again to
 * rebuild everything.
 */
using QuareTor.Sdk.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Missions;
using System.Collections.Generic;
using Pegasus.Utils;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class CaseProgressionPopup : PopupBase
    {
        [Header("Middle")]
        [SerializeField] private TextMeshProUGUI _title = null;
        [SerializeField] private TextMeshProUGUI _caseDetails = null;
        /// <summary>
        /// Receives the shown case in SetCase; its second argument is false only while the case
        /// status is MissionJustCompleted.
        /// </summary>
        [SerializeField] private CaseProgressionReport _report = null;
        [SerializeField] private ScrollRect _reportScrollRect = null;
        /// <summary>
        /// Target items are instantiated from _targetPrefab under this root and kept in _targets
        /// for reuse.
        /// </summary>
        [SerializeField] private Transform _targetsRoot = null;
        [SerializeField] private GameObject _targetPrefab = null;
        
        [Header("Right")]
        [SerializeField] private GameObject _intelBarRoot = null;
        [SerializeField] private TextMeshProUGUI _intelAmountText = null;
        [SerializeField] private Image _intelBarFill = null;
        [SerializeField] private Image _detailedTargetImage;
        [SerializeField] private TextMeshProUGUI _detailedTargetName = null;
        /// <summary>
        /// Its text comes from the conclusion passed to ShowDetailedTarget; the Animator bool
        /// ShowDetailedCompletedContainer is set only when that conclusion is not Unknown.
        /// </summary>
        [SerializeField, Tooltip("This label is shown during the mission completed animation showing Retired, arrested...")] private TextMeshProUGUI _detailedTargetMissionCompletedLabel = null;
        /// <summary>
        /// Activated, with _caseActiveRoot hidden, only when SetCase receives a null case.
        /// </summary>
        [SerializeField] private GameObject _caseInActiveRoot;
        [SerializeField] private GameObject _caseActiveRoot;
        [SerializeField] private GameObject _actionButton = null;
        [SerializeField] private GameObject _switchCaseButton = null;
        [SerializeField] private TextMeshProUGUI _actionButtonText = null;
        [SerializeField] private TextMeshProUGUI _nextCaseText = null;
        [SerializeField] private TextMeshProUGUI _statusInfoText = null;
        
        /// <summary>
        /// Shown only for a closed case whose difficulty is below 3, and hidden while a
        /// just-completed mission is still animating.
        /// </summary>
        [SerializeField] private GameObject _nextDifficultyButton = null;
        [SerializeField] private TextMeshProUGUI _nextDifficultyButtonText = null;

        /// <summary>
        /// Shown only for the container's current case while its intel is below the next
        /// requirement.
        /// </summary>
        [SerializeField] private TextMeshProUGUI _missionProgressTip = null;
        
        [Header("Joshi Calling")]
        [SerializeField] private CaseFileSelectionPopupJoshiCalling _joshiCallingContainer = null;

        /// <summary>
        /// Pool of target items: ClearTargets deactivates them instead of destroying them, and the
        /// item at index i is reused as the i-th target on the next rebuild.
        /// </summary>
        private readonly List<CaseTargetItem> _targets = new List<CaseTargetItem>();

        private CaseFileSelectionPanel _caseFileSelectionPanel;

        /// <summary>
        /// Case currently displayed; it can differ from _currentCase, which OnOpen sets from the
        /// container.
        /// </summary>
        private CaseProgressionModel _caseToShow;
        private CaseProgressionModel _currentCase;
        /// <summary>
        /// Needed by SetCase to compare CurrentCaseId with the shown case, and by the commands that
        /// the buttons run.
        /// </summary>
        private CaseContainerModel _caseContainerModel;


        /// <summary>
        /// Copy of the case's TargetIdJustRevealed, taken in EndJoshiCall before the status reset;
        /// -1 means no reveal animation is pending.
        /// </summary>
        private int saveTargetIdJustRevealed = -1;

        /// <summary>
        /// Item of the most recent completed mission from the last SetupTargets run, used by the
        /// mission-completed sequence.
        /// </summary>
        private CaseTargetItem lastTargetItem;
        /// <summary>
        /// Item of the first remaining target, which is the current one, from the last SetupTargets
        /// run.
        /// </summary>
        private CaseTargetItem currentTargetItem;

        /*Animation*/
        private Animator _animator;

        /*SoloClue*/
        private SoloClueModel _soloClueModel;
        /// <summary>
        /// Filled by the location subscription; it stays null until that model loads, and
        /// OnActionButtonClicked then skips the solo-clue check.
        /// </summary>
        private string _currentLocationId;

        public override void OnOpen()
        {
            base.OnOpen();
            // Must be fetched before Clear, which calls into the selection panel.
            _caseFileSelectionPanel = GetComponent<CaseFileSelectionPanel>();

            _animator = GetComponent<Animator>();
            // Resets the call flag so a reopen, including the reopens started by the commands
            // below, does not begin in the call state.
            _animator.SetBool("JoshiCall", false);
            Clear();

            // These callbacks only cache values for OnActionButtonClicked; they may run later than
            // this method returns.
            GameManager.Instance.SubscribeToModelLoading<LocationModel>(
                GameManager.Instance.PegasusModel.LocationModelDynamic,
                model =>
                {
                    _currentLocationId = model.CurrentLocationId;
                });
            
            GameManager.Instance.SubscribeToModelLoading<SoloClueModel>(GameManager.Instance.PegasusModel.SoloClueModelDynamic,
                model =>
                {
                    _soloClueModel = model;
                });

            // SetCase runs inside the callback, after _caseContainerModel is assigned, because
            // SetCase reads it.
            GameManager.Instance.Pipeline.LoadModel(GameManager.Instance.PegasusModel.CaseContainerDynamic, (CaseContainerModel model) =>
            {
                _caseContainerModel = model;
                _currentCase = model.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);
                SetCase(_currentCase);
            });

        }

        /// <summary>
        /// Rebuilds every panel for one case. Button visibility is set from closed, current, and
        /// intel state, then the status chooses one sequence: a call on full intel, the end-of-case
        /// animation when a new case must unlock, or the mission-completed animation.
        /// </summary>
        public void SetCase(CaseProgressionModel caseToShow)
        {
            // Clears before the null check, so a null case leaves no stale targets or report
            // behind.
            Clear();
            
            _caseToShow = caseToShow;

            if (_caseToShow == null)
            {
                _caseActiveRoot.SetActive(false);
                _caseInActiveRoot.SetActive(true);
                return;
            }
            
            saveTargetIdJustRevealed = -1;
            
            _caseFileSelectionPanel.Init(_caseContainerModel, _caseToShow);
            // The same cap drives the bar, the tip, the button text, and the status text. Example:
            // Intel 30 and cap 50 give the text "30/50" and a fill of 0.6. A cap of zero makes the
            // division non-finite, but the bar root is hidden below whenever the requirement is
            // not positive.
            int levelCap = _caseToShow.GetNextIntelRequirement(GameManager.Instance.Pipeline.ContentManager);
            
            _intelAmountText.text = $"{Localization.Instance.GetText("LOC_INTEL")}: {_caseToShow.Intel}/{levelCap}";
            _intelBarFill.fillAmount = _caseToShow.Intel / (float)levelCap;

            _title.text = Localization.Instance.GetCaseFileTitle(_caseToShow.CaseId);
            _caseDetails.text = Localization.Instance.GetText("LOC_CASE_CURRENT_DETAIL{Id}{Difficulty}",
                _caseToShow.CaseId,
                Localization.Instance.GetCaseFileDifficulty(_caseToShow.Difficulty));
            
            // Runs before the closed-case branch, which then replaces the detailed target that
            // SetupTargets chose.
            SetupTargets();
            _report.Show(_caseToShow, _caseToShow.Status != CaseProgressionModel.CaseStatus.MissionJustCompleted);

            // Hidden by default and shown only for an open case that is not the container's
            // current case.
            _switchCaseButton.SetActive(false);
            if (_caseToShow.CaseClosed)
            {
                // Indexes the last entry, so a closed case is expected to have at least one
                // completed mission.
                List<CompletedStoryMission> Missions = _caseToShow.CompletedMissions;
                ShowDetailedTarget(Missions[Missions.Count - 1].TargetId, true, Missions[Missions.Count - 1].Conclusion);
                
                // Example: difficulty 2 shows the button, and its text names difficulty 3;
                // difficulty 3 hides it. During MissionJustCompleted it stays hidden until
                // ShowEndOfCaseAnimationEnded shows it.
                _nextDifficultyButton.SetActive(_caseToShow.Status != CaseProgressionModel.CaseStatus.MissionJustCompleted && _caseToShow.Difficulty < 3);
                if (_caseToShow.Difficulty < 3)
                {
                    _nextDifficultyButtonText.text = Localization.Instance.GetText("LOC_CASE_REPLAY{difficulty}", Localization.Instance.GetCaseFileDifficulty(_caseToShow.Difficulty + 1));
                }
                
                _actionButton.SetActive(false);
            }
            else
            {
                _nextDifficultyButton.SetActive(false);
                // Viewing a case other than the current one offers only the switch button.
                if (_caseContainerModel.CurrentCaseId != _caseToShow.CaseId)
                {
                    _switchCaseButton.SetActive(true);
                    _actionButton.SetActive(false);
                    _missionProgressTip.gameObject.SetActive(false);
                }
                else
                {
                    _actionButton.SetActive(true);
                    // With enough intel the action button offers to engage the target; otherwise
                    // it offers to gather information, and the tip is shown.
                    _missionProgressTip.gameObject.SetActive(_caseToShow.Intel < levelCap);
                    if (_caseToShow.Intel >= levelCap)
                    {
                        _actionButtonText.text = Localization.Instance.GetText("LOC_CASE_PROGRESSION_ACTION_ENGAGE_TARGET");
                    }
                    else
                    {
                        _actionButtonText.text = Localization.Instance.GetText("LOC_CASE_PROGRESSION_ACTION_GATHER_INFO");
                    }

                    _nextCaseText.text = Localization.Instance.GetText("LOC_NEXT_TARGET_UNLOCKED");
                }
            }

            _intelBarRoot.SetActive(!_caseToShow.CaseClosed && _caseToShow.GetNextIntelRequirement(GameManager.Instance.Pipeline.ContentManager) > 0);
            string statusInfoText;
            // The intel check comes first, so a closed case whose intel is below the cap still
            // gets the gather-intel text.
            if (_caseToShow.Intel < levelCap)
            {
                statusInfoText = Localization.Instance.GetText("LOC_CASEFILES_STATUS_GATHER_INTEL");
            }
            else if (_caseToShow.CaseClosed)
            {
                statusInfoText = Localization.Instance.GetText("LOC_CASEFILES_STATUS_CASE_CLOSED");
            }
            else
            {
                statusInfoText = Localization.Instance.GetText("LOC_CASEFILES_STATUS_TARGET_LOCATED");
            }

            _statusInfoText.text = statusInfoText;
            
            _caseFileSelectionPanel.UpdateVisualisation();

            // Only one sequence starts per call, in this priority: full intel, then unlocking a
            // new case, then a completed mission.
            if (_caseToShow.Status == CaseProgressionModel.CaseStatus.JustGotFullIntel)
            {
                ShowJoshiCall();
            }
            else if (_caseContainerModel.NeedToUnlockNewCase())
            {
                ShowEndOfCaseAnimation();
            }
            else if (_caseToShow.Status == CaseProgressionModel.CaseStatus.MissionJustCompleted)
            {
                // The action button stays hidden until OnTargetCompletedAnimationDone turns it
                // back on.
                _actionButton.SetActive(false);
                if (_caseToShow.CaseClosed)
                {
                    ShowEndOfCaseAnimation();
                }
                else
                {
                    ShowMissionCompletedAnimation();
                }
            }
            // Runs last, so statuses forced at the start of a sequence are already reflected in
            // the visuals.
            UpdateTargetVisuals();
        }

        /// <summary>
        /// Lists completed missions first, then remaining targets, in pool order. When a new route
        /// was selected and previous routes are allowed, it uses the previous route's remaining
        /// targets, revealed set, and mission id. The completion sequence therefore plays on the
        /// old list until OnChangeRoutePanelHidden rebuilds it with false.
        /// </summary>
        private void SetupTargets(bool showPreviousRouteIfAvailable = true)
        {
            ClearTargets();
  
            int route = _caseToShow.Route;
            bool previousRouted = false;
            if (showPreviousRouteIfAvailable && _caseToShow.NewRouteSelected)
            {
                previousRouted = true;
                route = _caseToShow.PreviousRoute;
            }
            
            List<CompletedStoryMission> missions = _caseToShow.CompletedMissions;
            List<string> remainingTargetIds = previousRouted
                ? _caseToShow.PreviousRouteRemainingTargets
                : _caseToShow.GetRemainingTargetIds(GameManager.Instance.Pipeline.ContentManager);
            List<int> revealedTargets = previousRouted
                ? _caseToShow.PreviousRouteRevealedTargets
                : _caseToShow.RevealedTargets[_caseToShow.Route];
            
            int currentMissionId = previousRouted ? _caseToShow.PreviousRouteCurrentMissionId : _caseToShow.CurrentMissionId;
            
            // Equals the number of items the two loops fill, so the bound checks in the loops cap
            // them at exactly that total.
            int targetCount = remainingTargetIds.Count + missions.Count;
            int initializedTargets = 0;

            for(int i = 0; i < missions.Count && initializedTargets < targetCount; i++)
            {
                CaseTargetItem targetItem = GetTargetItem(targetCount, initializedTargets);
                // The last flag is true for a completed mission only when no targets remain.
                // Example: 3 missions and 0 remaining give targetCount 3, so only i == 2 is
                // flagged.
                targetItem.Init(missions[i].TargetId, true, missions[i].Conclusion, false, i == targetCount - 1);
                ++initializedTargets;
                lastTargetItem = targetItem;
            }

            for (int i = 0; i < remainingTargetIds.Count && initializedTargets < targetCount; ++initializedTargets, ++i)
            {
                CaseTargetItem targetItem = GetTargetItem(targetCount, initializedTargets);
                
                // I know this is a bit weird with the currentMissionId being base on 1, but range is base on 0 and needs to be offset by one - 1
                bool targetRevealed = revealedTargets.Contains(i + currentMissionId - 1);
                // The first remaining target is marked as current, and the last remaining target
                // is flagged as last.
                targetItem.Init(remainingTargetIds[i], targetRevealed, SuspectConclusion.Unknown, i == 0, i == remainingTargetIds.Count - 1);
  
                if (i == 0)
                {
                    // Also shows this target in the detail area; a closed case overrides that
                    // afterwards in SetCase.
                    currentTargetItem = targetItem;
                    ShowDetailedTarget(remainingTargetIds[i], targetRevealed, SuspectConclusion.Unknown);
                }
            }
        }

        private void UpdateTargetVisuals()
        {
            // Iterates the whole pool, inactive items included.
            for (int i = 0; i < _targets.Count; ++i)
            {
                _targets[i].UpdateVisuals();
            }
        }

        private CaseTargetItem InstantiateTarget(Transform parent)
        {
            GameObject go = Instantiate(_targetPrefab, parent);
            CaseTargetItem targetItem = go.GetComponent<CaseTargetItem>();

            return targetItem;
        }

        private void ShowDetailedTarget(CaseTargetItem targetItem)
        {
            ShowDetailedTarget(targetItem.TargetId, targetItem.Revealed, targetItem.Status);
        }

        /// <summary>
        /// A revealed target shows its character icon and name. An unrevealed one shows the
        /// "unknown" icon and a placeholder text. Any known conclusion also opens the completed
        /// container through the Animator bool.
        /// </summary>
        private void ShowDetailedTarget(string targetId, bool revealed, SuspectConclusion suspectConclusion)
        {
            if (revealed)
            {
                string characterVisualId = CharacterHelpers.GetCharacterVisualId(targetId);
                CharacterRosterIconHolder.AsyncSetIcon(_detailedTargetImage, characterVisualId);
                _detailedTargetName.text = Localization.Instance.GetCharacterName(characterVisualId);
            }
            else
            {
                CharacterRosterIconHolder.AsyncSetIcon(_detailedTargetImage, "unknown");
                _detailedTargetName.text = Localization.Instance.GetText("LOC_?");
            }

            _detailedTargetMissionCompletedLabel.text = Localization.Instance.GetCaseTargetStatus(suspectConclusion);
            _animator.SetBool("ShowDetailedCompletedContainer", suspectConclusion != SuspectConclusion.Unknown);
        }

        private CaseTargetItem GetTargetItem(int totalTargetCount, int initializedTargets)
        {
            CaseTargetItem targetItem = null;
            // Items are pooled: a new one is instantiated only when the pool has no item at this
            // slot yet, and then it is appended, so its position in _targets matches
            // initializedTargets because filling goes in order. Later calls reuse the item at that
            // index and reactivate it.
            if (_targets.Count <= initializedTargets)
            {
                targetItem = InstantiateTarget(_targetsRoot);
                _targets.Add(targetItem);
            }
            else
            {
                targetItem = _targets[initializedTargets];
                targetItem.gameObject.SetActive(true);
                targetItem.transform.SetSiblingIndex(initializedTargets);
            }

            return targetItem;
        }
        
        /// <summary>
        /// Only deactivates items, so the pool keeps its size and the item order.
        /// </summary>
        private void ClearTargets()
        {
            for (int i = 0; i < _targets.Count; ++i)
            {
                _targets[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Clears the targets, the selection panel, and the report, in that order.
        /// </summary>
        private void Clear()
        {
            ClearTargets();
            _caseFileSelectionPanel.Clear();
            _report.Clear();
        }

        /*Joshi Calling*/
        private void ShowJoshiCall()
        {
            // EndJoshiCall is passed as the callback for when the call finishes. If a target was
            // just revealed, the current item is forced to look unrevealed, so the reveal can
            // animate after the call.
            _joshiCallingContainer.Init(_caseToShow, CaseFileSelectionPopupJoshiCalling.JoshiCallType.GotFullIntel, EndJoshiCall);

            if (_caseToShow.TargetIdJustRevealed != -1)
            {
                if (currentTargetItem != null)
                {
                    currentTargetItem.ForceStatus(SuspectConclusion.Unknown, isCurrentTarget: true, revealed: false);
                }

                _animator.SetBool("JoshiCallTargetReveal", true);
            }

            _animator.SetBool("JoshiCall", true);
            // The first line of the call is shown only once the Start Joshi Call state has
            // finished.
            StartCoroutine(AnimatorTrigger.WaitForEndOfAnimation(_animator, "Start Joshi Call", ShowJoshiCallAnimationEnded));
        }

        private void ShowJoshiCallAnimationEnded()
        {
            _joshiCallingContainer.ShowFirstLineOfCall();
        }

        private void EndJoshiCall()
        {
            // Saved before UpdateCaseStatus, so ShowTargetRevealedAnimation still uses the value
            // from before the reset command ran.
            saveTargetIdJustRevealed = _caseToShow.TargetIdJustRevealed;
            UpdateCaseStatus();

            _animator.SetBool("JoshiCall", false);
            StartCoroutine(AnimatorTrigger.WaitForEndOfAnimation(_animator, "End Joshi Call", EndJoshiCallAnimationEnded));
            
        }

        private void EndJoshiCallAnimationEnded()
        {
            ShowTargetRevealedAnimation();
        }

        private void ShowTargetRevealedAnimation()
        {
            // Restores the current item's real status before triggering the reveal animation; the
            // FTUE check runs whether or not a reveal happened.
            if (saveTargetIdJustRevealed != -1)
            {
                if (currentTargetItem != null)
                {
                    currentTargetItem.RestoreStatus();
                }

                _animator.SetTrigger("JoshiCallStartTargetReveal");
            }

            GameManager.Instance.CheckAndDisplayFTUE();
        }

        //case complete
        private void ShowEndOfCaseAnimation()
        {
            // The EndCase bool stays true until ShowEndOfCaseAnimationEnded clears it on the path
            // with no locked case.
            _animator.SetBool("EndCase", true);
            StartCoroutine(AnimatorTrigger.WaitForEndOfAnimation(_animator, "End Case Start", ShowEndOfCaseAnimationEnded));
        }

        public void ShowEndOfCaseAnimationEnded()
        {
            // With a locked case, that case plays its unlock animation, then a case-completed call
            // runs whose callback is StartNextCase. Without one, the end-of-case state is cleared,
            // the status is reset, and the next-difficulty button is offered below difficulty 3.
            if (_caseFileSelectionPanel.FirstLockedCase != null)
            {
                _caseFileSelectionPanel.FirstLockedCase.UnlockCase();
                StartCoroutine(AnimatorTrigger.WaitForEndOfAnimation(_caseFileSelectionPanel.FirstLockedCase.Animator, "Unlock Animation", ShowEndCaseJoshiCall));
            }
            else
            {
                _animator.SetBool("EndCase", false);
                UpdateCaseStatus();
                
                _nextDifficultyButton.SetActive( _caseToShow.Difficulty < 3);
            }
        }

        //show calling animation about case complete
        private void ShowEndCaseJoshiCall()
        {
            // Same start as ShowJoshiCall, but with the case-completed call type, no target-reveal
            // handling, and StartNextCase as the callback.
            _joshiCallingContainer.Init(_caseToShow, CaseFileSelectionPopupJoshiCalling.JoshiCallType.CaseCompleted, StartNextCase);
            _animator.SetBool("JoshiCall", true);
            StartCoroutine(AnimatorTrigger.WaitForEndOfAnimation(_animator, "Start Joshi Call", ShowJoshiCallAnimationEnded));
        }

        //show animation about new case
        private void ShowNewCaseAnimation()
        {
            // Called after OnOpen has rebuilt the popup for the next case.
            _animator.SetTrigger("NewCase");
        }

        private void ShowMissionCompletedAnimation()
        {
            if (lastTargetItem != null)
            {
                // For the animation, the last completed target is shown as the current, revealed
                // one, and the real current target as not current. RestoreStatus undoes both
                // later.
                lastTargetItem.ForceStatus(SuspectConclusion.Unknown, isCurrentTarget: true, revealed: true);    
            }
            
            if (currentTargetItem != null)
            {
                currentTargetItem.ForceStatus(SuspectConclusion.Unknown, isCurrentTarget: false, revealed: currentTargetItem.Revealed);
            }

            // Reached only for an open case with MissionJustCompleted, so a completed mission
            // exists to index.
            CompletedStoryMission lastMission = _caseToShow.CompletedMissions[_caseToShow.CompletedMissions.Count - 1];
            ShowDetailedTarget(lastMission.TargetId, true, lastMission.Conclusion);
            _animator.SetTrigger("MissionCompleted");
            StartCoroutine(AnimatorTrigger.WaitForEndOfAnimation(_animator, "Mission Completed", OnAnimationEndedMissionCompleted));
        }

        public void OnAnimationEndedMissionCompleted()
        {
            if (lastTargetItem != null)
            {
                lastTargetItem.RestoreStatus();
                // Waits for the item's own Completed animation before moving on to the next
                // target.
                lastTargetItem.AddMissionCompletedCallback("Completed", OnTargetCompletedAnimationDone);
            }
        }

        /// <summary>
        /// If the route did not change, the current item is restored and the NewTarget trigger
        /// plays. If it changed, the item stays forced until the route rebuild, and the Change
        /// Route state drives two callbacks. The callback at normalized time 0.5 rebuilds the list;
        /// the one at 1.5 restores the item and triggers NewTarget.
        /// </summary>
        public void OnTargetCompletedAnimationDone()
        {
            if (currentTargetItem != null && _caseToShow.NewRouteSelected == false)
            {
                currentTargetItem.RestoreStatus();
            }
            _actionButton.SetActive(true);

            ShowDetailedTarget(currentTargetItem);
            if (_caseToShow.NewRouteSelected)
            {
                _animator.SetTrigger("ChangeRoute");
                StartCoroutine(AnimatorTrigger.WaitForNormalizedTimeInAnimation(_animator, "Change Route", OnChangeRoutePanelHidden, 0.5f));
                StartCoroutine(AnimatorTrigger.WaitForNormalizedTimeInAnimation(_animator, "Change Route", OnChangeRouteAnimationDone, 1.5f));
            }
            else
            {
                _animator.SetTrigger("NewTarget");
            }
            // Resets the transient status so reopening does not replay the completion sequence.
            UpdateCaseStatus();
        }

        public void OnChangeRoutePanelHidden()
        {
            // Rebuilds with the new route, so currentTargetItem now refers to that route's first
            // remaining target, which stays forced until OnChangeRouteAnimationDone.
            SetupTargets(showPreviousRouteIfAvailable: false);
            if (currentTargetItem != null)
            {
                currentTargetItem.ForceStatus(SuspectConclusion.Unknown, isCurrentTarget: false, revealed: currentTargetItem.Revealed);
            }
            UpdateTargetVisuals();
        }

        public void OnChangeRouteAnimationDone()
        {
            if (currentTargetItem != null)
            {
                currentTargetItem.RestoreStatus();    
            }
            _animator.SetTrigger("NewTarget");
        }

        private void ShowNewTargetAnimation()
        {
            currentTargetItem.RestoreStatus();
        }

        /// <summary>
        /// Resets only the two transient statuses; any other status is left unchanged.
        /// </summary>
        private void UpdateCaseStatus()
        {
            if (_caseToShow.Status == CaseProgressionModel.CaseStatus.JustGotFullIntel ||
                _caseToShow.Status == CaseProgressionModel.CaseStatus.MissionJustCompleted)
            {
                GameManager.Instance.Pipeline.ExecuteCommand(new SetupCaseStatusCommand(_caseContainerModel, CaseProgressionModel.CaseStatus.None));
            }
        }

        private void StartNextCase()
        {
            // Looks up the next case by file number. Example: CaseId 4 searches for CaseFile 5.
            // When there is none, nothing runs and the popup is not rebuilt.
            StoryMissions nextCase = GameManager.Instance.Pipeline.ContentManager.GetContent<StoryMissionsList>("BinaryGed/StoryMissionsList").Find(c => c.CaseFile == _caseToShow.CaseId + 1);
            if (nextCase != null)
            {
                GameManager.Instance.Pipeline.LoadModel(GameManager.Instance.PegasusModel.CaseContainerDynamic, (CaseContainerModel model) =>
                {
                    // The status is reset before the available cases are checked and the next case
                    // is selected. OnOpen then rebuilds everything before the NewCase trigger
                    // plays.
                    UpdateCaseStatus();
                    GameManager.Instance.Pipeline.ExecuteCommand(new CheckAvailableCasesCommand(model));
                    GameManager.Instance.Pipeline.ExecuteCommand(new SelectCaseCommand(_caseToShow.CaseId + 1, model, GameManager.Instance.PegasusModel.Cashier));

                    OnOpen();
                    ShowNewCaseAnimation();
                });
            }
        }

        public void OnButtonClicked()
        {
            Close();
        }

        public void OnPlayNextDifficultyButtonClicked()
        {
            // Asks for confirmation only when an open current case would be abandoned. The bool
            // from the popup becomes stopCurrentCase, and a closed or missing current case
            // proceeds directly.
            CaseProgressionModel currentCase = _caseContainerModel.GetCurrentCase(GameManager.Instance.Pipeline.ContentManager);
            if (currentCase != null && currentCase.CaseClosed == false)
            {
                PopupManager.Instance.Open<ConfirmationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, popup =>
                {
                    popup.Show(
                            Localization.Instance.GetText("LOC_UI_REPLAY_HARDER_CONFIRMATION_TITLE"),
                            Localization.Instance.GetText("LOC_UI_REPLAY_HARDER_CONFIRMATION_MESSAGE"),
                            Localization.Instance.GetText("LOC_YES"),
                            Localization.Instance.GetText("LOC_NO"),
                            PlayNextDifficulty);
                });
            }
            else
            {
                PlayNextDifficulty(true);
            }
        }
        
        public void PlayNextDifficulty(bool stopCurrentCase)
        {
            // A false answer from the confirmation does nothing.
            if (stopCurrentCase)
            {
                GameManager.Instance.Pipeline.LoadModel(GameManager.Instance.PegasusModel.CaseContainerDynamic, (CaseContainerModel model) =>
                {
                    GameManager.Instance.Pipeline.ExecuteCommand(new CheckAvailableCasesCommand(model));
                    // Selects the shown case's id again after checking available cases, then
                    // rebuilds the popup.
                    GameManager.Instance.Pipeline.ExecuteCommand(new SelectCaseCommand(_caseToShow.CaseId,model, GameManager.Instance.PegasusModel.Cashier));

                    OnOpen();
                });
            }
        }
        
        public void OnSwitchCaseClicked()
        {
            // The confirmation answer is passed to SwitchCase, which acts only on true.
            PopupManager.Instance.Open<ConfirmationPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive, popup =>
            {
                popup.Show(Localization.Instance.GetText("LOC_UI_SWITCH_CASE_CONFIRMATION_TITLE"),  Localization.Instance.GetText("LOC_UI_SWITCH_CASE_CONFIRMATION_MESSAGE"), Localization.Instance.GetText("LOC_YES"),
                    Localization.Instance.GetText("LOC_NO"), SwitchCase);
            });
        }

        public void SwitchCase(bool stopCurrentCase)
        {
            if (stopCurrentCase)
            {
                GameManager.Instance.Pipeline.LoadModel(GameManager.Instance.PegasusModel.CaseContainerDynamic, (CaseContainerModel model) =>
                {
                    // Makes the shown case the selected one, then rebuilds the popup so the switch
                    // button gives way to the action button.
                    GameManager.Instance.Pipeline.ExecuteCommand(new SelectCaseCommand(_caseToShow.CaseId, model, GameManager.Instance.PegasusModel.Cashier));
                    OnOpen();
                });
            }
        }

        public void OnActionButtonClicked()
        {
            // Does nothing for a closed case. Otherwise the popup closes first. With enough intel,
            // team selection opens. Without it, a solo mission at the current location gets the
            // camera to focus on a character; if none can be focused, the map opens focused on a
            // solo mission.
            if (!_caseToShow.CaseClosed)
            {
                Close();
                int levelCap = _caseToShow.GetNextIntelRequirement(GameManager.Instance.Pipeline.ContentManager);
                if (_caseToShow.Intel >= levelCap)
                {
                    PopupManager.Instance.Open<TeamSelectionPopup3D>(PopupManager.OpenFlags.Additive);
                }
                else
                {
                    bool soloClueAvailable = false;
                    if (_soloClueModel != null && _currentLocationId != null)
                    {
                        // Refreshes the solo-clue model before it is scanned; the loop stops at
                        // the first mission set on the current location.
                        GameManager.Instance.Pipeline.ExecuteCommand(new CheckSoloCluesCommand(_soloClueModel,
                            GameManager.Instance.PegasusModel.Cashier,
                            GameManager.Instance.PegasusModel.Player,
                            _caseContainerModel,
                            _currentLocationId));

                        for (var i = 0; i < _soloClueModel.MissionSets.Count && !soloClueAvailable; i++)
                        {
                            var missionSet = _soloClueModel.MissionSets[i];
                            if (missionSet.MapLocationId == _currentLocationId)
                            {
                                soloClueAvailable = true;
                            }
                        }
                    }

                    bool characterHasFocus = false;
                    if (soloClueAvailable)
                    {
                        characterHasFocus = Location.LocationController.Instance.FocusOnClosestCharacterWithSoloMission();
                    }

                    if (characterHasFocus)
                    {
                        Close();
                    }
                    else
                    {
                        // Loads the transition scene only if it is not already loaded, then opens
                        // the map popup additively.
                        if (!SceneManager.GetSceneByName("Spinner_ToLocation").isLoaded)
                        {
                            SceneManager.LoadScene("Spinner_ToLocation");
                        }

                        PopupManager.Instance.Open<MapPopup>(PopupManager.OpenFlags.Additive, popup =>
                        {
                            GameManager.Instance.SetChatTicker(popup.ChatTickerPosition);
                            popup.FocusOnSoloMission();
                        });
                    }
                }
            }
        }


        /*Others*/
        private void Close()
        {
            // After closing, the street HUD is asked to refresh its case button.
            PopupManager.Instance.Close<CaseProgressionPopup>();
            PopupManager.Instance.Get<StreetHUD>(popup =>
            {
                popup.UpdateCaseButton();
            });
        }
    }
}
