using System.Collections.Generic;
using UnityEngine;

namespace Pegasus.Core
{
	/// <summary>
	/// Reuses instances of a pooled prefab: CreateInstance hands out a released instance or a new
	/// clone of the prefab, and PooledBehaviour.Release gives it back.
	/// </summary>
	public class ObjectPool<T> where T : PooledBehaviour<T>
	{
		private readonly T _prefab;
		private readonly List<T> _instances = new List<T>();
		private readonly Stack<int> _released = new Stack<int>();

		public ObjectPool(T prefab)
		{
			_prefab = prefab;
		}

		/// <summary>
		/// Takes an instance from the pool, cloning the prefab when none is free, and activates it.
		/// </summary>
		public T CreateInstance()
		{
			T instance;
			if (_released.Count > 0)
			{
				instance = _instances[_released.Pop()];
			}
			else
			{
				instance = Object.Instantiate(_prefab);
				instance._pool = this;
				instance._poolIndex = _instances.Count;
				_instances.Add(instance);
			}

			instance.CreateInstance();
			return instance;
		}

		/// <summary>
		/// Deactivates the instance and keeps it for the next CreateInstance.
		/// </summary>
		public void ReleaseInstance(PooledBehaviour<T> instance)
		{
			instance.ReleaseInstance();
			_released.Push(instance._poolIndex);
		}
	}
}
