/*
 * Animates an Image's fill amount from one value to another after a delay. Each call starts its
 * own coroutine. The coroutine sets the start value, waits, then updates the fill once per frame
 * along an AnimationCurve until the set length has passed.
 */
using UnityEngine;
using System.Collections;
using Pegasus.UX;
using UnityEngine.UI;

namespace Pegasus.UX.Effects
{
    public class ProgressBarAnimationEffect : MonoBehaviour {

        [SerializeField]
        float delayToStart;

        [SerializeField]
        float animationLenght;

        [SerializeField]
        AnimationCurve animationCurve;

        [SerializeField]
        Image _barFill;

        public void Animate(float from, float to)
        {
            StartCoroutine(AnimateCoRoutine(from,to));
        }

        IEnumerator AnimateCoRoutine(float from, float to)
        {
            // The start value is shown at once, during the delay as well.
            _barFill.fillAmount = from;
            yield return new WaitForSeconds(delayToStart);
            // A constant rate covering the full change over the animation length. Example: going
            // from 0.2 to 0.8 over 2 seconds gives 0.3 per second.
            float updateSpeed = Mathf.Abs(to - from) / animationLenght;
            
            float timer = 0;
            // Nothing is assigned after the loop, so the last fill shown is the one from the final
            // frame.
            while (timer <= animationLenght)
            {
                float currentValue = from + animationCurve.Evaluate(timer / animationLenght) * (to - from);
                // Adds one frame of linear progress towards the target and caps at the target in
                // either direction.
                currentValue = from <= to
                    ? Mathf.Min(currentValue + updateSpeed * Time.deltaTime, to)
                    : Mathf.Max(currentValue - updateSpeed * Time.deltaTime, to);
                _barFill.fillAmount = currentValue;
                timer += Time.deltaTime;
                yield return null;
            }
        }
    }
}
