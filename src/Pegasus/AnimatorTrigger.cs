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
		/// Waits until the animator has entered the state. An animator without a controller never
		/// changes state, so it does not wait.
		/// </summary>
		public static IEnumerator WaitForStartOfAnimation(Animator animator, string stateName, Action callback)
		{
			int stateHash = Animator.StringToHash(stateName);
			while (animator.runtimeAnimatorController != null && animator.GetCurrentAnimatorStateInfo(0).shortNameHash != stateHash)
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
		/// Waits until the animator has entered the state and then for normalizedTime of its
		/// length (1 is one full play).
		/// </summary>
		public static IEnumerator WaitForNormalizedTimeInAnimation(Animator animator, string stateName, Action callback, float normalizedTime)
		{
			yield return WaitForStartOfAnimation(animator, stateName, null);
			yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length * normalizedTime);

			callback?.Invoke();
		}
	}
}
