/*
 * Draws one target in a case's target chain: its portrait, name, status text and the arrow to the
 * next target. The visual state comes from Animator booleans. Init records the target's state
 * twice, as current values and as saved copies. ForceStatus can then override status, current flag
 * and reveal for display and redraw, and RestoreStatus puts the saved values back. Init must run
 * before UpdateVisuals or ForceStatus, because it fetches the Animator they use. A caller can also
 * wait for an animator state to finish through AddMissionCompletedCallback.
 */
using System;
using DG.Tweening;
using Pegasus.Model;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    public class CaseTargetItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _targetName;

        [SerializeField]
        private GameObject      _retiredRoot;

        [SerializeField]
        private TextMeshProUGUI _retiredText;

        [SerializeField]
        private GameObject      _activeTargetPhotoEffect;

        [SerializeField]
        private GameObject      _activeTargetSelected;

        [SerializeField]
        private GameObject      _retiredTargetSelected;

        [SerializeField]
        private GameObject      _activeTargetFrame;

        [SerializeField]
        private GameObject      _retiredTargetFrame;

        [SerializeField]
        private GameObject      _nextTargetFrame;

        [SerializeField]
        private GameObject      _targetUnknown;
        
        [SerializeField]
        private Image           _portrait;

        [SerializeField]
        private GameObject      _nextTargetArrow;

        private string              _targetId;
        private bool                _revealed;
        /// <summary>
        /// The saved copies are written only by Init, so RestoreStatus always returns to the values
        /// given at Init. _isLastTarget has no copy because ForceStatus never changes it.
        /// </summary>
        private bool                _revealedSaved;
        private SuspectConclusion   _status;
        private bool                _isCurrentTarget;
        private bool                _isLastTarget;
        private SuspectConclusion   _statusdSaved;
        private bool                _isCurrentTargetSaved;
        private Animator            _animator;

        public string   TargetId
        {
            get { return _targetId; }
        }
        
        public bool Revealed
        {
            get { return _revealed; }
        }

        public SuspectConclusion Status
        {
            get { return _status; }
        }

        /// <summary>
        /// Can be called again to reset the item, which also resets the saved copies.
        /// </summary>
        public void Init(string targetId, bool revealed, SuspectConclusion status = SuspectConclusion.Unknown, bool isCurrentTarget = false, bool isLastTarget = false)
        {
            _animator       = GetComponent<Animator>();
            _targetId       = targetId;
            _revealed       = revealed;
            _revealedSaved  = revealed;
            _status         = status;
            _statusdSaved   = _status;
            _isCurrentTarget = isCurrentTarget;
            _isCurrentTargetSaved = isCurrentTarget;
            _isLastTarget   = isLastTarget;
        }
        
        public void UpdateVisuals()
        {
            // Any conclusion other than Unknown counts as completed, and this drives the
            // TargetCompleted animator flag.
            bool completed   = _status != SuspectConclusion.Unknown;
            
            // The portrait is loaded only for revealed targets; hidden ones keep whatever image
            // the portrait already shows.
            if (_revealed)
            {
                CharacterRosterIconHolder.AsyncSetIcon(_portrait, CharacterHelpers.GetCharacterVisualId(_targetId));
            }

            _animator.SetBool("TargetRevealed", _revealed);
            _animator.SetBool("TargetCompleted", completed);
            _animator.SetBool("TargetCurrent", _isCurrentTarget);

            _retiredText.text       = Localization.Instance.GetCaseTargetStatus(_status);
            // The last target in the chain hides the arrow that points to a following target.
            _nextTargetArrow.SetActive(!_isLastTarget);
            
            // Unrevealed targets show the localized "LOC_?" text instead of the character's name.
            _targetName.text        = _revealed ? Localization.Instance.GetCharacterName(CharacterHelpers.GetCharacterVisualId(_targetId)) : Localization.Instance.GetText("LOC_?");
        }

        /// <summary>
        /// Changes only the displayed state; the saved copies stay as they are, so RestoreStatus
        /// can undo this.
        /// </summary>
        public void ForceStatus(SuspectConclusion status, bool isCurrentTarget, bool revealed = true)
        {
            _status                 = status;
            _isCurrentTarget        = isCurrentTarget;
            _revealed               = revealed;
            UpdateVisuals();
        }

        public void RestoreStatus()
        {
            ForceStatus(_statusdSaved, _isCurrentTargetSaved, _revealedSaved);
        }

        /// <summary>
        /// Runs a coroutine that waits for the named animator state to end and then invokes the
        /// callback. Like any Unity coroutine, it needs this GameObject to be active.
        /// </summary>
        public void AddMissionCompletedCallback(string stateName, Action callback)
        {
            StartCoroutine (AnimatorTrigger.WaitForEndOfAnimation(_animator, stateName, callback));
        }

        
    }
}
