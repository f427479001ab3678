/*
 * Reports an XP item inventory to analytics as its RefId plus the RefIds of the items it holds,
 * and records a change when that id list differs from an earlier copy.
 */
using System.Linq;
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class XpItemInventoryModelAnalytics : Analyzable<XpItemInventoryModel>
{
	public XpItemInventoryModelAnalytics(XpItemInventoryModel o) : base(o) {}

	protected override XpItemInventoryModel GetCopy(XpItemInventoryModel o)
	{
		// Inventory is copied into a new list, so in-place changes to the list do not appear in the
		// copy.
		return new XpItemInventoryModel{
			RefId = o.RefId,
			Capacity = o.Capacity,
			MaxCapacity = o.MaxCapacity,
			Inventory = o.Inventory?.ToList(),
		};
	}
		
	protected override int HashCode()
	{
		return (int)actual.RefId;
	}
	
	protected override bool HasObject(XpItemInventoryModel obj)
	{
		return obj.RefId == actual.RefId;
	}
	
	protected override void RecordSnapshot()
	{
		recordable.RecordField("XpItemInventory_RefId", actual.RefId);
		recordable.RecordField("XpItemInventory_XpItem_RefIds", GetXpItemRefIds(actual));
	}
	
	protected override void RecordChange()
	{
		// Only the item id list is compared, so a change to Capacity or MaxCapacity alone records
		// nothing.
		recordable.RecordChange("XpItemInventory_XpItem_RefIds", GetXpItemRefIds(copy), GetXpItemRefIds(actual));
		
		if (recordable.HasRecords)
		{
			recordable.RecordField("XpItemInventory_RefId", actual.RefId);
		}
	}

	/// <summary>
	/// Joins the RefIds of non-null slots, each followed by a semicolon: items 3 and 9 with an
	/// empty slot between them give "3;9;".
	/// </summary>
	private string GetXpItemRefIds(XpItemInventoryModel model)
	{
		string output = string.Empty;
		
		for(int i = 0; i < model.Inventory.Count; ++i)
		{
				if (model.Inventory[i] != null)
					output += model.Inventory[i].RefId + ";";
		}
		
		return output;
	}
}
