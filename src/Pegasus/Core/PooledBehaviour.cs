using UnityEngine;

namespace Pegasus.Core
{
	/// <summary>
	/// MonoBehaviour base class that can be used for objects that will be pooled in an ObjectPool.
	/// </summary>
	public class PooledBehaviour<T> : MonoBehaviour where T : PooledBehaviour<T>
	{
		/// <summary>
		/// Gets the pool this object is attached to. This is null if not using a pool, 
		/// or not initialized yet.
		/// </summary>
		internal ObjectPool<T> _pool;
		
		/// <summary>
		/// Gets the index of this instance in the pool.
		/// </summary>
		internal int _poolIndex;

		/// <summary>
		/// Virtual method that can be overriden by inheriting classes that will be called when an 
		/// object is assigned from an ObjectPool.
		/// </summary>
		protected virtual void OnCreateInstance()
		{
			// Overrides that skip the base call must activate the object themselves.
			this.gameObject.SetActive(true);
		}
		
		/// <summary>
		/// Virtual method that can be overriden by inheriting classes that will be called when an 
		/// object is returned to an ObjectPool.
		/// </summary>
		protected virtual void OnReleaseInstance()
		{
			this.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Release this instance back to the pool it was assigned from.
		/// </summary>
		public void Release()
		{
			// Requires an assigned pool, since _pool is dereferenced directly.
			_pool.ReleaseInstance(this);
		}

		/// <summary>
		/// Casts to the concrete pooled type. This holds because T is constrained to derive from
		/// PooledBehaviour&lt;T&gt;.
		/// </summary>
		public static implicit operator T(PooledBehaviour<T> t)
		{
			return (T)t;
		}

		/// <summary>
		/// Internal method used to make virtual OnCreateInstance accessible by ObjectPool.
		/// </summary>
		internal void CreateInstance()
		{
			OnCreateInstance();
		}

		/// <summary>
		/// Internal method used to make virtual OnReleaseInstance accessible by ObjectPool. 
		/// </summary>
		internal void ReleaseInstance()
		{
			OnReleaseInstance();
		}
	}
}
