/*
 * Acts on DOTween tweens that share an id, optionally keeping only those whose target GameObject
 * sits under a given transform.
 */
using DG.Tweening;
using UnityEngine;
using System.Collections.Generic;

namespace Pegasus.Utils
{
    public class DoTweenUtils : MonoBehaviour
    {
        /// <summary>
        /// Appends the matching tweens one after another, so they play in series in TweensById
        /// order, followed by the callback. A null target takes every tween with the id. Otherwise
        /// only GameObject targets under target, or target itself, are kept.
        /// </summary>
        public static void PlayTweens(string tweenId, Transform target, TweenCallback callback)
        {
            Sequence tweenSequences = DOTween.Sequence();
            List<Tween> tweens = DOTween.TweensById(tweenId);
            if (tweens != null)
            {
                for (int i = 0; i < tweens.Count; i++)
                {
                    if (target == null || (tweens[i].target is GameObject && ((GameObject)tweens[i].target).transform.IsChildOf(target)))
                    {
                        tweenSequences.Append(tweens[i]);
                    }
                }
            }

            if (callback != null)
            {
                tweenSequences.AppendCallback(callback);
            }

            // Restart starts the new sequence from its beginning. With no matching tweens and no
            // callback it is empty.
            tweenSequences.Restart();
        }

        /// <summary>
        /// Unlike PlayTweens, this has no branch for a null target, so only tweens whose GameObject
        /// lies under target are rewound.
        /// </summary>
        public static void Rewind(Transform target, string tweenId)
        {
            List<Tween> tweens = DOTween.TweensById(tweenId);
            if (tweens != null)
            {
                for (int i = 0; i < tweens.Count; i++)
                {
                    if (tweens[i].target is GameObject && ((GameObject)tweens[i].target).transform.IsChildOf(target))
                    {
                        tweens[i].Rewind();
                    }
                }
            }
        }
    }
}
