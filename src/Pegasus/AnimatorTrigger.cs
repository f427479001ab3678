using System;
using System.Collections;
using UnityEngine;

namespace Pegasus
{
	/// <summary>
	/// Coroutines that wait on an animator's base layer reaching a named state, or a point in it,
	/// then run a callback. Start them with StartCoroutine.
	/// </summary>
	public static class AnimatorTrigger
	{
		/// <summary>
		/// Waits until the animator has entered the state.
		/// </summary>
		public static IEnumerator WaitForStartOfAnimation(Animator animator, string stateName, Action callback)
		{
			while (!animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
			{
				yield return null;
			}

			callback?.Invoke();
		}

		/// <summary>
		/// Waits until the animator has entered the state and played it through once.
		/// </summary>
		public static IEnumerator WaitForEndOfAnimation(Animator animator, string stateName, Action callback)
		{
			yield return WaitForNormalizedTimeInAnimation(animator, stateName, callback, 1f);
		}

		/// <summary>
		/// Waits until the animator is in the state at normalizedTime or later (1 is one full play).
		/// </summary>
		public static IEnumerator WaitForNormalizedTimeInAnimation(Animator animator, string stateName, Action callback, float normalizedTime)
		{
			while (true)
			{
				AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
				if (info.IsName(stateName) && info.normalizedTime >= normalizedTime)
				{
					break;
				}

				yield return null;
			}

			callback?.Invoke();
		}
	}
}
