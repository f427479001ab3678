/*
 * Shows one pooled button per usable skill of the acting unit and turns a single tracked pointer
 * into select, confirm, highlight and detail-popup actions. Unity's event system calls the pointer
 * and drag handlers, which store the press state and a position local to this RectTransform in one
 * shared PointerData. Update watches that state to detect a long press. The Handle methods look up
 * the button under the stored position, then raise OnSelectSkill or OnConfirmSkill, move the
 * highlight or show the popup. Input and UpdateAvailableSkills are ignored until
 * ShowAvailableSkills makes the buttons visible, and HideAvailableSkills switches them off again.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk.Math;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using Pegasus.FirstTimeUserExperience;
using Pegasus.Model.Combat;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace Pegasus.Combat
{
    /// <summary>
    /// Component below has been designed with consideration about certain aspects of the mobile platform, so input is filtered and supports
    /// a complex set of interactions.
    /// </summary>

    [RequireComponent(typeof(RectTransform))]
    public class CombatUISkillButtons : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
    {
        /// <summary>
        /// State of the one pointer being followed; a second pointer is ignored while this one is
        /// pressed.
        /// </summary>
        private class PointerData
        {
            public bool IsPressed;
            public PointerEventData.InputButton Button;

            /// <summary>
            /// Unscaled time of the press, restarted by every drag event, so a long press means
            /// resting this long at one spot.
            /// </summary>
            public float Time;
            public bool IsLongPress;

            public bool IsDrag;
            /// <summary>
            /// Pointer position in the local space of this component's RectTransform, not screen
            /// space.
            /// </summary>
            public Vector2 Position;
        }

        private const string _audioEventNameSkillSelected = "Common/UI/UI_SelectAction";

        [Serializable]
        public class SkillSelectionEvent : UnityEvent<int, ISkill>
        {
        }

        [SerializeField]
        private GameObject _skillButtonPrefab;

        [SerializeField]
        private float _longPressDuration = 0.4f;

        [SerializeField]
        private CombatUISkillPopup _skillPopup;

        public SkillSelectionEvent OnSelectSkill = new SkillSelectionEvent();
        public SkillSelectionEvent OnConfirmSkill = new SkillSelectionEvent();

        /// <summary>
        /// CurrentSkill as it was when the pointer went down, or null after a drag; HandleClick
        /// compares against it to choose between select and confirm.
        /// </summary>
        protected ISkill PointerDownSkill { get; private set; }
        public ISkill CurrentSkill { get; private set; }

        private readonly PointerData _currentPointer = new PointerData();

        private RectTransform _rectTransform;
        private readonly List<CombatUISkillButton> _skillButtons = new List<CombatUISkillButton>();

        private int _skillButtonsCount;
        private bool _skillButtonsVisible;

        private CombatUISkillButton _currentPopupButton;
        private CombatUISkillButton _currentHighlightButton;

        /// <summary>
        /// Reuses pooled buttons in order, one per skill whose Trigger is Use, and creates prefab
        /// instances only when the pool runs short; the pool never shrinks. The index given to each
        /// button is the skill's index in attacker.AvailableSkills, not the button slot. For skills
        /// [passive, A, B] where A and B are usable, slots 0 and 1 get indices 1 and 2. Does
        /// nothing while hidden.
        /// </summary>
        public void UpdateAvailableSkills(CombatVisualization.Actor attacker, CombatVisualization.Actor target, ISkill currentSkill, CombatUISkillButton.SkillAvailabilityChecker isAvailable, FixedPoint extraEnergy)
        {
            if (!_skillButtonsVisible) return;

            CurrentSkill = currentSkill;

            var skillButtonsLength = _skillButtons.Count;
            var availableSkillCount = attacker.AvailableSkills.Count;

            _skillButtonsCount = 0;
            for (var i = 0; i < availableSkillCount; i++)
            {
                var skill = attacker.AvailableSkills[i];
                if (skill.Trigger != SkillTriggerType.Use)
                    continue;

                if (_skillButtonsCount >= skillButtonsLength)
                {
                    // The button lives on the instance's first child, so the instance root is the
                    // button's parent, which is why both are toggled below.
                    var skillButtonObj = Instantiate(_skillButtonPrefab);
                    skillButtonObj.transform.SetParent(transform, false);
                    _skillButtons.Add(skillButtonObj.transform.GetChild(0).GetComponent<CombatUISkillButton>());
                    skillButtonsLength++;
                }

                var isSkillCurrent = skill == CurrentSkill;
                // Keeps the highlight on the same skill across refreshes, matched by skill rather
                // than by button.
                var isHighlighted = _currentHighlightButton != null && skill == _currentHighlightButton.CurrentSkill;
                _skillButtons[_skillButtonsCount].SetCurrentSkill(i, attacker, target, skill, isSkillCurrent, isHighlighted, isAvailable, extraEnergy);
                _skillButtons[_skillButtonsCount].gameObject.SetActive(true);
                _skillButtons[_skillButtonsCount].gameObject.transform.parent.gameObject.SetActive(true);
                _skillButtonsCount++;
            }

            // Slots past the used count are hidden but kept for later reuse.
            for (var i = _skillButtonsCount; i < skillButtonsLength; i++)
            {
                _skillButtons[i].gameObject.SetActive(false);
                _skillButtons[i].gameObject.transform.parent.gameObject.SetActive(false);
            }
        }

        protected void RefreshAvailableSkills()
        {
            for (var i = 0; i < _skillButtonsCount; i++)
            {
                var skillButton = _skillButtons[i];
                skillButton.RefreshCurrentSkill(skillButton == _currentHighlightButton);
            }
        }

        /// <summary>
        /// Visibility is set first because UpdateAvailableSkills returns early while hidden.
        /// </summary>
        public void ShowAvailableSkills(CombatVisualization.Actor attacker, CombatVisualization.Actor target, ISkill currentSkill, CombatUISkillButton.SkillAvailabilityChecker isAvailable, FixedPoint extraEnergy)
        {
            _skillButtonsVisible = true;

            UpdateAvailableSkills(attacker, target, currentSkill, isAvailable, extraEnergy);

            // Clears a press left over from before, since OnPointerDown ignores new presses while
            // one is marked pressed.
            _currentPointer.IsPressed = false;
        }

        public void HideAvailableSkills()
        {
            for (var i = 0; i < _skillButtonsCount; i++)
            {
                _skillButtons[i].gameObject.SetActive(false);
                _skillButtons[i].gameObject.transform.parent.gameObject.SetActive(false);
            }
            _skillButtonsCount = 0;

            _skillButtonsVisible = false;
        }

        /// <summary>
        /// Calling again with the same button does nothing, so a long drag resting on one button
        /// does not raise selection again. An unavailable skill still gets its popup and highlight
        /// but is not selected.
        /// </summary>
        public void ShowPopup(CombatUISkillButton button)
        {
            if (button != _currentPopupButton)
            {
                _currentPopupButton = _currentHighlightButton = button;

                button.PopulateSkillButtonPopup(_skillPopup);
                _skillPopup.SetSkillButtonActive(true);

                if (button.IsAvailable)
                {
                    OnSelectSkill.Invoke(button.CurrentIndex, CurrentSkill = button.CurrentSkill);
                }

                RefreshAvailableSkills();
            }
        }

        public void ResetPopup()
        {
            // Uses Unity's object truth test, so a destroyed button also counts as no popup.
            if (_currentPopupButton)
            {
                if (FTUEManager.Instance.IsTooltipTutorialStep())
                {
                    FTUEManager.Instance.SetLongTapReleaseOccurred(true);
                }

                _currentPopupButton = _currentHighlightButton = null;
                _skillPopup.SetSkillButtonActive(false);
                RefreshAvailableSkills();
            }
        }

        /// <summary>
        /// Expects a position local to this RectTransform and returns the first visible button
        /// containing it, or null.
        /// </summary>
        protected CombatUISkillButton FindButtonAtPosition(Vector2 position)
        {
            for (var i = 0; i < _skillButtonsCount; i++)
            {
                var button = _skillButtons[i];
                var buttonRectT = button.RectTransform;
                var buttonPosition = _rectTransform.TransformPoint(position);
                if (RectTransformUtility.RectangleContainsScreenPoint(button.RectTransform, buttonPosition))
                {
                    return button;
                }
            }

            return null;
        }

        /// <summary>
        /// Reached from OnPointerClick and OnEndDrag unless the press became a long press, and acts
        /// only on available buttons. HandlePointerDown has already selected the pressed skill.
        /// Tapping the skill that was current before the press therefore gives a confirm, while
        /// tapping a different skill gives a second select. After a drag PointerDownSkill is null,
        /// so the release selects unless CurrentSkill is also null.
        /// </summary>
        protected void HandleClick()
        {
            var button = FindButtonAtPosition(_currentPointer.Position);
            if (button != null && button.IsAvailable)
            {
                SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_audioEventNameSkillSelected);
                if (CurrentSkill != PointerDownSkill)
                {
                    OnSelectSkill.Invoke(button.CurrentIndex, CurrentSkill = button.CurrentSkill);
                }
                else
                {
                    OnConfirmSkill.Invoke(button.CurrentIndex, CurrentSkill = button.CurrentSkill);
                }
            }
        }

        protected void HandleLongPress()
        {
            var button = FindButtonAtPosition(_currentPointer.Position);
            if (button != null)
            {
                ShowPopup(button);
            }
        }

        /// <summary>
        /// The highlight follows the pointer, and clearing PointerDownSkill makes the ending
        /// release a select rather than a confirm.
        /// </summary>
        protected void HandleDrag()
        {
            var button = FindButtonAtPosition(_currentPointer.Position);
            if (button != null)
            {
                PointerDownSkill = null;

                if (button.IsAvailable)
                {
                    OnSelectSkill.Invoke(button.CurrentIndex, CurrentSkill = button.CurrentSkill);
                }

                _currentHighlightButton = button;
                RefreshAvailableSkills();
            }
        }

        /// <summary>
        /// After a long press, dragging moves the popup to whichever button is under the pointer.
        /// </summary>
        protected void HandleLongDrag()
        {
            var button = FindButtonAtPosition(_currentPointer.Position);
            if (button != null)
            {
                PointerDownSkill = null;
                ShowPopup(button);
            }
        }

        /// <summary>
        /// Saved before the selection below changes CurrentSkill, for HandleClick's comparison.
        /// </summary>
        protected void HandlePointerDown()
        {
            PointerDownSkill = CurrentSkill;

            var button = FindButtonAtPosition(_currentPointer.Position);
            if (button != null)
            {
                if (button.IsAvailable)
                {
                    OnSelectSkill.Invoke(button.CurrentIndex, CurrentSkill = button.CurrentSkill);
                }

                _currentHighlightButton = button;
                RefreshAvailableSkills();
            }
        }

        /// <summary>
        /// ResetPopup only refreshes when a popup was open, so the last refresh also clears the
        /// highlight after a plain tap.
        /// </summary>
        protected void HandlePointerUp()
        {
            _currentHighlightButton = null;
            ResetPopup();
            RefreshAvailableSkills();
        }

        /// <summary>
        /// Uses unscaled time, so long presses are detected even when the game time scale is zero.
        /// With the default 0.4 s, a press at 10.0 fires HandleLongPress on the first frame at or
        /// after 10.4. It fires only once per press because IsLongPress stays set.
        /// </summary>
        private void Update()
        {
            if (!_skillButtonsVisible) return;

            if (_currentPointer.IsPressed)
            {
                if (!_currentPointer.IsLongPress)
                {
                    var holdDur = Time.unscaledTime - _currentPointer.Time;
                    if (holdDur >= _longPressDuration)
                    {
                        _currentPointer.IsLongPress = true;
                        HandleLongPress();
                    }
                }
            }
        }

        /// <summary>
        /// Only one pointer is tracked; any further press while it is held is dropped.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_skillButtonsVisible) return;

            if (_currentPointer.IsPressed)
                return;

            _currentPointer.IsPressed = true;
            _currentPointer.Button = eventData.button;
            _currentPointer.Time = Time.unscaledTime;
            _currentPointer.IsLongPress = false;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out _currentPointer.Position);
            _currentPointer.IsDrag = false;

            HandlePointerDown();
        }

        /// <summary>
        /// Releases from a different mouse button than the one pressing are ignored.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_skillButtonsVisible) return;

            if (!_currentPointer.IsPressed || _currentPointer.Button != eventData.button)
                return;

            _currentPointer.IsPressed = false;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out _currentPointer.Position);

            HandlePointerUp();
        }

        /// <summary>
        /// Unity sends this after OnPointerUp. IsLongPress stays set from that press, so releasing
        /// a long press does not also select or confirm.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!_skillButtonsVisible) return;

            if (eventData.button != _currentPointer.Button)
                return;

            if (!_currentPointer.IsLongPress)
            {
                HandleClick();
            }
        }

        /// <summary>
        /// Restarting the timer here and on each drag event makes the long press count from the
        /// last movement.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!_skillButtonsVisible) return;

            if (eventData.button != _currentPointer.Button)
                return;

            _currentPointer.IsDrag = true;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out _currentPointer.Position);
            _currentPointer.Time = Time.unscaledTime;
        }

        /// <summary>
        /// Ending a drag counts as a click at the final position unless a long press happened.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_skillButtonsVisible) return;

            if (eventData.button != _currentPointer.Button)
                return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out _currentPointer.Position);
            _currentPointer.Time = Time.unscaledTime;

            if (!_currentPointer.IsLongPress)
            {
                HandleClick();
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_skillButtonsVisible) return;

            if (eventData.button != _currentPointer.Button)
                return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(_rectTransform, eventData.position, eventData.pressEventCamera, out _currentPointer.Position);
            _currentPointer.Time = Time.unscaledTime;

            if (!_currentPointer.IsLongPress)
            {
                HandleDrag();
            }
            else
            {
                HandleLongDrag();
            }
        }

        /// <summary>
        /// Cached once; every handler and FindButtonAtPosition rely on it being set before input
        /// arrives.
        /// </summary>
        private void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
        }
    }
}
