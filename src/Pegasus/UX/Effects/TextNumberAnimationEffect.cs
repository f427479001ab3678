/*
 * Counts a TextMeshPro label from one integer to another. It waits a delay, then writes a floored
 * value on each frame that follows an AnimationCurve over the animation length. An optional format
 * string is stored on the component, and its "xxx" marker is replaced by the number.
 */
using UnityEngine;
using System.Collections;
using Pegasus.UX;
using TMPro;

namespace Pegasus.UX.Effects
{
    public class TextNumberAnimationEffect : MonoBehaviour {

        [SerializeField]
        float delayToStart;

        [SerializeField]
        float animationLenght;

        [SerializeField]
        AnimationCurve animationCurve;

        [SerializeField]
        TextMeshProUGUI label;

        

        private string _textFormat;

        public void Animate(int from, int to, string textFormat = null)
        {
            // Stored in a field and read on every frame, so a later call also changes the format
            // of a count already running.
            _textFormat = textFormat;
            StartCoroutine(AnimateCoRoutine(from,to));
        }

        IEnumerator AnimateCoRoutine(int from, int to)
        {
            yield return new WaitForSeconds(delayToStart);
            // Example: counting from 10 to 20 over 2 seconds gives a step of 5 per second.
            float updateSpeed = Mathf.Abs(to - from) / animationLenght;
            
            float timer = 0;
            while (timer <= animationLenght)
            {
                float currentValue = from + animationCurve.Evaluate(timer / animationLenght) * (to - from);
                // The value is capped at to in the direction of counting.
                currentValue = to >= from
                    ? Mathf.Min(currentValue + updateSpeed * Time.deltaTime, (float)to)
                    : Mathf.Max(currentValue - updateSpeed * Time.deltaTime, (float)to);
                // Flooring means a value of 19.7 shows as 19.
                SetupText(Mathf.FloorToInt(currentValue).ToString());
                timer += Time.deltaTime;
                yield return null;
            }
        }

        void SetupText(string currentValue)
        {
            if (_textFormat == null)
            {
                label.text = currentValue;
            }
            else
            {
                // Only the literal "xxx" is replaced, and every occurrence of it is. A format
                // without the marker shows unchanged.
                label.text = _textFormat.Replace("xxx", currentValue);
            }
        }
    }
}
