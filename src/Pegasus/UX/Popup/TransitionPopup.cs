/*
 * Plays a full-screen transition by opening itself as an additive popup over the current screen.
 * The static helpers look up each popup type's intro and outro effects in TransitionEffectHolder.
 * StartTransition opens this popup and runs the effect coroutine on it. A crossfade covers the
 * screen with a screenshot of it; otherwise a fade texture fades in and later out. The caller's
 * callback fires while the screen is fully covered, so content changes behind it stay hidden, and
 * the popup closes itself after the fade out.
 */
using QuareTor.Sdk.UX.Popup;
using QuareTor.Sdk.Core;
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Pegasus.VFX;

namespace Pegasus.UX.Popup
{
    public class TransitionPopup : PopupBase
    {
        [SerializeField] private RawImage _transitionImage = null;
        private float _transitionTime = 0;

        /// <summary>
        /// Opens the popup of the given type, with the transition intro effect, and calls the callback when ready.
        /// </summary>
        public static void OpenWithIntro<T>(PopupManager.OpenFlags openFlags, Action<T> callback = null) where T : PopupBase
        {
            // With no intro effect, the target popup opens at once, without a transition.
            TransitionEffectHolder.DefaultTransitions data = AssetHolder<TransitionEffectHolder>.Instance.GetPopupData<T>();
            if (data.Intro != TransitionEffectType.None)
            {
                PopupTransition(openFlags, data.Intro, callback);
            }
            else
            {
                PopupManager.Instance.Open<T>(openFlags, callback);
            }

        }

        /// <summary>
        /// Starts the outro transition effect for the popup, falling back to its intro effect.
        /// </summary>
        public static void Outro<T>(Action callback = null) where T : PopupBase
        {
            // If the popup has neither an outro nor an intro effect, nothing runs and the callback
            // is never called.
            TransitionEffectHolder.DefaultTransitions data = AssetHolder<TransitionEffectHolder>.Instance.GetPopupData<T>();
            if (data.Outro != TransitionEffectType.None)
            {
                StartTransition(data.Outro, callback);
            }
            else if (data.Intro != TransitionEffectType.None)
            {
                StartTransition(data.Intro, callback);
            }
        }

        /// <summary>
        /// Performs a transition to a popup. Callback is called when ready to change.
        /// </summary>
        public static void PopupTransition<T>(PopupManager.OpenFlags openFlags, TransitionEffectType type, Action<T> callback = null) where T : PopupBase
        {
            // The target popup opens inside the transition callback, so it appears only once the
            // screen is covered.
            StartTransition(type: type, callback: () =>
            {
                PopupManager.Instance.Open<T>(openFlags, callback);
            });
        }

        /// <summary>
        /// Starts a transition and calls the callback when the content behind it can be changed.
        /// </summary>
        public static void StartTransition(TransitionEffectType type, Action callback = null)
        {
            // The coroutine runs on the newly opened transition instance, which closes itself when
            // its effect ends.
            PopupManager.Instance.Open<TransitionPopup>(PopupManager.OpenFlags.Additive, transition =>
            {
                transition.StartCoroutine(transition.Transition(callback,type));
            });
        }

        private IEnumerator Transition(Action callback, TransitionEffectType type = TransitionEffectType.None)
        {
            // Effect data is looked up by the enum value's name.
            TransitionEffectHolder.TransitionData data = AssetHolder<TransitionEffectHolder>.Instance[type.ToString()];
            _transitionImage.material = data.Material;

            if (data.CrossFade)
            {
                yield return Crossfade(data, callback);
            }
            else
            {
                yield return FadeIn(data, callback);
            }
        }

        private IEnumerator Crossfade(TransitionEffectHolder.TransitionData data, Action callback = null)
        {
            // The overlay is hidden and the end of the frame awaited, so the screenshot captures
            // the rendered screen without the overlay.
            UXHelpers.GameObjectSetActive(_transitionImage.gameObject, false);
            yield return new WaitForEndOfFrame();
            _transitionImage.texture = TakeScreenshot();
            yield return null;
            UXHelpers.GameObjectSetActive(_transitionImage.gameObject, true);
            float fadeTime = data.Duration;
            _transitionImage.color = data.FadeColor;
            UXHelpers.GameObjectSetActive(_transitionImage.gameObject, true);
            // The callback runs while the screenshot covers the screen fully opaque, before the
            // fade reveals the new content.
            if (callback != null)
            {
                callback();
            }
            yield return TransitionTimer(duration: fadeTime, reverse: true);
            // The screenshot texture is detached and destroyed after the fade so that it does not
            // stay in memory.
            Texture screenshot = _transitionImage.texture;
            _transitionImage.texture = null;
            Destroy(screenshot);
            PopupManager.Instance.Close<TransitionPopup>();
        }

        private IEnumerator FadeIn(TransitionEffectHolder.TransitionData data, Action callback = null)
        {
            float fadeTime = data.Duration;
            _transitionImage.texture = data.FadeTexture;
            _transitionImage.color = data.FadeColor;
            UXHelpers.GameObjectSetActive(_transitionImage.gameObject, true);
            // Fades the overlay in to full opacity; the callback then runs while the screen is
            // hidden.
            yield return TransitionTimer(duration: fadeTime);
            if (callback != null)
            {
                callback();
            }
            // The fade out runs as a separate coroutine on the same instance and closes the popup
            // when it finishes.
            StartCoroutine(FadeOut(fadeTime));
        }

        private IEnumerator FadeOut(float duration)
        {
            yield return TransitionTimer(duration: duration, reverse: true);
            PopupManager.Instance.Close<TransitionPopup>();
        }

        private IEnumerator TransitionTimer(float duration, bool reverse = false)
        {
            // Each frame adds unscaledDeltaTime / duration, so the effect ignores Time.timeScale.
            // For example, a duration of 0.5 at 60 frames per second takes about 30 frames. A zero
            // duration makes the step infinite, so the loop ends after one frame.
            _transitionTime = 0;
            Color lastColor = _transitionImage.color;
            while (_transitionTime < 1)
            {
                _transitionTime += Time.unscaledDeltaTime / duration;
                // Only alpha changes; the colour's RGB stays as set before the timer started.
                lastColor.a = reverse ? 1 - _transitionTime : _transitionTime;
                _transitionImage.color = lastColor;
                yield return null;
            }
            // Snaps alpha to its exact end value, because the last step can overshoot past 1.
            lastColor.a = reverse ? 0 : 1;
            _transitionImage.color = lastColor;
        }

        public static Texture2D TakeScreenshot()
        {
            Vector2 _screenSize = new Vector2(Screen.width, Screen.height);
            Texture2D texture = new Texture2D((int)_screenSize.x, (int)_screenSize.y);
            // ReadPixels copies from the current render target, so this must run after rendering,
            // as Crossfade does after WaitForEndOfFrame.
            texture.ReadPixels(new Rect(0, 0, (int)_screenSize.x, (int)_screenSize.y), 0, 0, false);
            texture.Apply();
            return texture;
        }
    }
}
