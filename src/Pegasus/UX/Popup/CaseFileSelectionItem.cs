/*
 * Shows one case file as an entry in a selection list, in either a locked or an unlocked look.
 * InitLocked and InitUnlocked set the case id, the model (null when locked) and the animator
 * state, then hand over to Init, which stores the selection flag and click callback and calls
 * UpdateVisuals. UpdateVisuals works out every visible element from two facts: whether a model is
 * present and whether that case is closed. UnlockCase plays the unlock animation and then applies
 * FakeVisualsForNewCase instead of rebuilding from a model. OnClick passes the case id to the
 * callback given at unlocked init.
 */
using System;
using Pegasus.Model;
using Pegasus.Model.Missions;
using I2.Loc;
using QuareTor.Sdk.Core;
using UnityAnalyticsService;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;

namespace Pegasus.UX.Popup
{
    public class CaseFileSelectionItem : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private GameObject _unlockedContainer;
        [SerializeField] private GameObject _lockedContainer;
        [SerializeField] private GameObject _inactiveSelected;
        [SerializeField] private GameObject _activeSelected;
        [SerializeField] private GameObject _inactiveBg;
        [SerializeField] private GameObject _activeBg;
        [SerializeField] private GameObject _inactiveFrame;
        [SerializeField] private GameObject _activeFrame;
        [SerializeField] private TextMeshProUGUI _caseFileNameText;
        [SerializeField] private TextMeshProUGUI _lockedCaseFileNameText;
        [SerializeField] private TextMeshProUGUI _difficultyText;
        [SerializeField] private TextMeshProUGUI _statusText;
        [SerializeField] private GameObject[] _targetsContainer;
        [SerializeField] private GameObject[] _targetsCompleted;

        /// <summary>
        /// Animator parameter hashes, computed once per instance: "Unlock" is used as a trigger and
        /// "Locked" as a bool.
        /// </summary>
        private int _anmUnlockAnim = Animator.StringToHash("Unlock");
        private int _anmLocked = Animator.StringToHash("Locked");
        /// <summary>
        /// Null means locked, because UpdateVisuals takes the lock state from this field and not
        /// from the animator.
        /// </summary>
        private CaseProgressionModel _caseProgressionModel;
        private int _caseId;
        private Action<int> _caseSelectedCallback;
        private bool _isSelected;

        public Animator Animator { get { return _animator; } }

        public void InitLocked(int caseId)
        {
            // A null model makes UpdateVisuals show the locked container, and the null callback
            // passed below makes OnClick do nothing.
            _caseProgressionModel = null;
            _caseId = caseId;
            _animator.SetBool(_anmLocked, true);
            // Clears an unlock trigger that was set earlier but not yet consumed, so a reused item
            // does not play the unlock animation.
            _animator.ResetTrigger(_anmUnlockAnim);
            Init(false, null);
        }

        public void InitUnlocked(CaseProgressionModel caseProgressionModel, bool isSelected, Action<int> caseSelectedCallback)
        {
            _caseProgressionModel = caseProgressionModel;
            // caseProgressionModel must not be null, since it is dereferenced here.
            _caseId = caseProgressionModel.CaseId;
            _animator.SetBool(_anmLocked, false);
            _animator.ResetTrigger(_anmUnlockAnim);
            Init(isSelected, caseSelectedCallback);
        }

        public void UnlockCase()
        {
            // Only the animator and the elements set in FakeVisualsForNewCase change;
            // _caseProgressionModel keeps the value InitLocked gave it.
            _animator.SetTrigger(_anmUnlockAnim);
            _animator.SetBool(_anmLocked, false);

            FakeVisualsForNewCase();
        }

        private void Init(bool isSelected, Action<int> caseSelectedCallback)
        {
            _caseSelectedCallback = caseSelectedCallback;
            _isSelected = isSelected;
            UpdateVisuals();
        }

        public void OnClick()
        {
            if (_caseSelectedCallback != null)
                _caseSelectedCallback(_caseId);
        }

        public void FakeVisualsForNewCase()
        {
            // Matches what UpdateVisuals shows for an open, selected case: difficulty 0,
            // "investigating", all target markers hidden, and the active frame and highlight on.
            _difficultyText.text = Localization.Instance.GetCaseFileDifficulty(0);
            _statusText.text = Localization.Instance.GetText("LOC_CASE_STATUS_INVESTIGATING");
            for (int i = 0; i < _targetsContainer.Length; i++)
            {
                _targetsContainer[i].SetActive(false);
            }
            for (int i = 0; i < _targetsCompleted.Length; i++)
            {
                _targetsCompleted[i].SetActive(false);
            }
            _activeFrame.SetActive(true);
            _activeSelected.SetActive(true);
        }

        public void UpdateVisuals()
        {
            bool isLocked = _caseProgressionModel == null;
            _lockedContainer.SetActive(isLocked);
            _unlockedContainer.SetActive(!isLocked);

            // Active means unlocked and not closed, and it picks which frame and highlight pair is
            // shown.
            bool isActive = _caseProgressionModel != null && !_caseProgressionModel.CaseClosed;

            if (!isLocked && _caseProgressionModel != null)
            {
                _difficultyText.text = Localization.Instance.GetCaseFileDifficulty(_caseProgressionModel.Difficulty);
                if (_caseProgressionModel.CaseClosed)
                {
                    // A closed case below difficulty 3 advertises its next difficulty as
                    // available; for example, closed at 1 shows difficulty 2. At 3 or above it
                    // keeps the difficulty from the line before and shows "completed".
                    if (_caseProgressionModel.Difficulty < 3)
                    {
                        _difficultyText.text = Localization.Instance.GetCaseFileDifficulty(_caseProgressionModel.Difficulty + 1);
                        _statusText.text = Localization.Instance.GetText("LOC_CASE_STATUS_AVAILABLE");
                    }
                    else
                    {
                        _statusText.text = Localization.Instance.GetText("LOC_CASE_STATUS_COMPLETED");
                    }
                }
                else if(isActive)
                {
                    _statusText.text = Localization.Instance.GetText("LOC_CASE_STATUS_INVESTIGATING");
                }
                else
                {
                    _statusText.text = Localization.Instance.GetText("LOC_CASE_STATUS_AVAILABLE");
                }

                // One target slot is shown per target id of the current mission, capped at the
                // slot count; for example, 2 ids and 4 containers show the first two.
                StoryMissions missionDefinition = _caseProgressionModel.GetCurrentMissionDefinition(GameManager.Instance.Pipeline.ContentManager);
                string[] unitIdsInMission = missionDefinition.GetTargetIds();
                for (int i = 0; i < _targetsContainer.Length; i++)
                {
                    _targetsContainer[i].SetActive(unitIdsInMission != null && i < unitIdsInMission.Length);
                }
                // A null CompletedMissions counts as zero, so every completed marker is hidden.
                int numCompleted = _caseProgressionModel.CompletedMissions != null ? _caseProgressionModel.CompletedMissions.Count : 0;
                for (int i = 0; i < _targetsCompleted.Length; i++)
                {
                    _targetsCompleted[i].SetActive(i < numCompleted);
                }
            }

            // Each pair is exclusive, so at most one frame and at most one highlight is on, and a
            // locked item shows none of the four.
            _inactiveFrame.SetActive(!isLocked && !isActive);
            _activeFrame.SetActive(!isLocked && isActive);
            _inactiveSelected.SetActive(!isLocked && _isSelected && !isActive);
            _activeSelected.SetActive(!isLocked && _isSelected && isActive);

            // "00" pads to two digits: 7 becomes "07" and 123 stays "123". Both texts are set so
            // the number shows in whichever container is active.
            string caseNumber = _caseId.ToString("00");
            _caseFileNameText.text = caseNumber;
            _lockedCaseFileNameText.text = caseNumber;
        }
    }
}
