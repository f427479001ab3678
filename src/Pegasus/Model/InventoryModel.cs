/*
 * Generic capacity-limited inventory of models, each identified both by a string id from GetId and
 * by a numeric RefId. Items sit in insertion order in one public list, and lookups scan it
 * linearly and return the first match. AddItem enforces the capacity and rejects a second item
 * with the same RefId, though several items may share a string id. Until Capacity is set, for
 * example by Init, it is zero and every add throws.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public abstract class InventoryModel<T> : Brivatec.Sdk.Model
		where T : Brivatec.Sdk.Model, IInventoryItem
	{
		public int Capacity { get; set; }

		public int MaxCapacity { get; set; }

		public bool IsFull { get { return Inventory.Count >= Capacity; } }

		public bool IsEmpty { get { return Inventory.Count == 0; } }

		public List<T> Inventory = new List<T>();
		
		public virtual void Init(int defaultCapacity, int maxCapacity)
		{
			if (defaultCapacity > maxCapacity)
				throw new ArgumentException("Default inventory capacity cannot exceeed maximum capacity");
			
			// Init replaces the list, discarding any items already held.
			Inventory = new List<T>();
			Capacity = defaultCapacity;
			MaxCapacity = maxCapacity;
		}
		
		public T GetItemById(string id)
		{
			for(int i = 0; i < Inventory.Count; ++i)
				if(Inventory[i].GetId() == id)
					return Inventory[i];
			
			throw new Exception("Could not find item with id:" + id + " from inventory");
		}
		
		private List<T> _resultList = new List<T>();
		/// <summary>
		/// The returned list is one shared instance cleared on each call. A caller that keeps
		/// results across calls must copy them.
		/// </summary>
		public List<T> GetItemsById(string id)
		{
			_resultList.Clear();
			
			for(int i = 0; i < Inventory.Count; ++i)
				if(Inventory[i].GetId() == id)
					_resultList.Add(Inventory[i]);
			
			return _resultList;
		}

		
		public T GetItemByModelRef(long modelRef)
		{
			for(int i = 0; i < Inventory.Count; ++i)
			{
				if(Inventory[i].RefId == modelRef)
					return Inventory[i];
			}
			
			throw new Exception("Could not find item with Refid:" + modelRef + " from inventory");
		}
		
		public T GetItemByIdIfExists(string id)
		{
			for(int i = 0; i < Inventory.Count; ++i)
				if(Inventory[i].GetId() == id)
					return Inventory[i];

			return null;
		}
		
		public T GetItemByModelRefIfExists(long modelRef)
		{
			for(int i = 0; i < Inventory.Count; ++i)
			{
				if(Inventory[i].RefId == modelRef)
					return Inventory[i];
			}
			
			return null;
		}
		
		public void AddItem(T item)
		{
			// The capacity check runs before the duplicate check, so adding a duplicate to a full
			// inventory is reported as full.
			if(Inventory.Count >= Capacity)
				throw new Exception("Inventory is full");
			
			for(int i = 0; i < Inventory.Count; ++i)
				if(item.RefId == Inventory[i].RefId) 
					throw new Exception("Item already in inventory id: " + item.GetId());
			
			Inventory.Add(item);
		}

		public bool RemoveItemById(string id)
		{
			bool result = false;

			for (int i = 0; i < Inventory.Count; ++i)
			{
				if (Inventory[i].GetId() == id)
				{
					// Removes only the first item with that id and reports whether one was found.
					Inventory.RemoveAt(i);
					result = true;
					break;
				}
			}

			return result;
		}
		
		public bool RemoveItemByModelRef(long modelRef)
		{
			bool result = false;

			for (int i = 0; i < Inventory.Count; ++i)
			{
				if (Inventory[i].RefId == modelRef)
				{
					Inventory.RemoveAt(i);
					result = true;
					break;
				}
			}
			
			return result;
		}
		
		public void IncreaseCapacity(int addedCapacity)
		{
			// Clamps to MaxCapacity. With Capacity 20 and MaxCapacity 25, adding 10 gives 25 while
			// adding 3 gives 23.
			if (Capacity + addedCapacity >= MaxCapacity)
				Capacity = MaxCapacity;
			else
				Capacity = Capacity + addedCapacity;
		}
		
		public bool Contains(T item)
		{
			for (int i = 0; i < Inventory.Count; ++i)
				if (Inventory[i].RefId == item.RefId)
					return true;
			
			return false;
		}
		
		public bool Contains(long refId)
		{
			for (int i = 0; i < Inventory.Count; ++i)
				if (Inventory[i].RefId == refId)
					return true;
			
			return false;
		}

		public override Brivatec.Sdk.Model[] GetModels()
		{
			// Returns a new array, so changing it does not alter the inventory list.
			return Inventory.ToArray();
		}
	}
}
