/*
 * Runs several coroutines at once and ends when all have finished, counting live tasks on a pooled
 * Join whose pool slots below _poolIndex are in use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Core {
	public class Join {
		int _index;
		int _activeCount;

		Join(int index) {
			_index = index;
		}

		IEnumerator Wrap(MonoBehaviour context, IEnumerator task) {
			// StartCoroutine runs Wrap up to its first yield at once, so the count rises before
			// the wait loop reads it.
			_activeCount++;
			yield return context.StartCoroutine(task);
			_activeCount--;
		}

		static List<Join> _pool = new List<Join>();
		static int _poolIndex = 0;

		public static IEnumerator WaitAll(MonoBehaviour context, params IEnumerator[] tasks) {

			if(_poolIndex >= _pool.Count) {
				_pool.Add(new Join(_poolIndex));
			}

			Join join = _pool[_poolIndex++];

			int count = tasks.Length;
			for(int i = 0; i < count; i++) {
				context.StartCoroutine(join.Wrap(context, tasks[i]));
			}

			while(join._activeCount > 0){
				yield return null;
			}

			_poolIndex--;

			// Moves the last in-use join into the freed slot so used slots stay contiguous:
			// A(0),B(1) with A done becomes B(0),A(1).
			_pool[join._index] = _pool[_poolIndex];
			_pool[join._index]._index = join._index;
			_pool[_poolIndex] = join;
			join._index = _poolIndex;
		}

	}
}
