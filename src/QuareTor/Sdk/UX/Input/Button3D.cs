/*
 * Turns EventSystem pointer events into a four-state button for an object, driving an optional
 * Animator with one trigger per state and invoking caller-registered action lists. Every state
 * change goes through SetState, which fires the matching trigger only when the state actually
 * differs. _pressDown remembers a press between down and up, so re-entering the object while it is
 * held restores Pressed. Interactable gates click, down and up callbacks, and Update forces the
 * Disabled state each frame while it is false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuareTor.Sdk.UX.Input
{
    public class Button3D : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IPointerEnterHandler
    {
        [HideInInspector]
        public List<Action> OnClick = new List<Action>();
        [HideInInspector]
        public List<Action> PointerDown = new List<Action>();
        [HideInInspector]
        public List<Action> PointerUp = new List<Action>();
        public Button3DState State;
        public bool Interactable = true;
        public string NormalTrigger = "Normal";
        public string HighlightedTrigger = "Highlighted";
        public string PressedTrigger = "Pressed";
        public string DisabledTrigger = "Disabled";
        /// <summary>
        /// Taken from this GameObject in Awake; when absent, state is still tracked but no triggers
        /// fire.
        /// </summary>
        private Animator _animator;
        private bool _pressDown;

        private void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        private void Update()
        {
            // Runs every frame, so any pointer event that sets another state while
            // non-interactable is undone on the next frame.
            if (!Interactable && State != Button3DState.Disabled)
            {
                SetState(Button3DState.Disabled);
            }

            if (_animator == null)
            {
                return;
            }

            // Resyncs the animation: if the base layer is in a state named like PressedTrigger
            // while the logical state is already Normal, the Normal trigger is fired again. This
            // relies on the Animator state sharing the trigger's name.
            var currAnimatorName = _animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
            var hashName = Animator.StringToHash(PressedTrigger);
            if (currAnimatorName == hashName && State == Button3DState.Normal)
            {
                _animator.SetTrigger(NormalTrigger);
            }
        }

        private void OnStateChange(Button3DState toState)
        {
            if (_animator == null)
            {
                return;
            }

            switch (toState)
            {
                case Button3DState.Normal:
                    {
                        _animator.SetTrigger(NormalTrigger);
                        break;
                    }
                case Button3DState.Highlighted:
                    {
                        _animator.SetTrigger(HighlightedTrigger);
                        break;
                    }
                case Button3DState.Pressed:
                    {
                        _animator.SetTrigger(PressedTrigger);
                        break;
                    }
                case Button3DState.Disabled:
                    {
                        _animator.SetTrigger(DisabledTrigger);
                        break;
                    }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            if (OnClick != null)
            {
                foreach (var onClick in OnClick)
                {
                    onClick();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!Interactable)
            {
                return;
            }

            SetState(Button3DState.Pressed);
            _pressDown = true;

            var pointerDown = PointerDown;
            if (pointerDown != null)
            {
                foreach (var down in pointerDown)
                {
                    down();
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // No Interactable check here. A pointer that left while held and comes back returns to
            // Pressed, and from Highlighted, Pressed or Disabled no highlight is applied.
            if (_pressDown)
            {
                SetState(Button3DState.Pressed);
            }
            else if (State == Button3DState.Normal)
            {
                SetState(Button3DState.Highlighted);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Returns to Normal even when non-interactable; Update then sets Disabled again on the
            // next frame.
            SetState(Button3DState.Normal);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Clears the held flag even when disabled, so a press begun before disabling does not
            // make a later enter show Pressed.
            if (!Interactable)
            {
                _pressDown = false;
                return;
            }

            SetState(Button3DState.Normal);
            _pressDown = false;

            var pointerUp = PointerUp;
            if (pointerUp != null)
            {
                foreach (var up in pointerUp)
                {
                    up();
                }
            }
        }

        private void SetState(Button3DState s)
        {
            // Triggers fire only on real transitions, so repeated calls with the same state do not
            // re-trigger the Animator.
            if (State != s)
            {
                OnStateChange(s);
            }

            State = s;
        }

        public enum Button3DState
        {
            Normal = 0,
            Highlighted = 1,
            Pressed = 2,
            Disabled = 3
        }
    }
}
