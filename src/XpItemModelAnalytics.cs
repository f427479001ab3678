/*
 * Reports an XP item to analytics by its RefId and Id, records a change when the Id differs from
 * the earlier copy, and tags that change with the RefId.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class XpItemModelAnalytics : Analyzable<XpItemModel>
{
	public XpItemModelAnalytics(XpItemModel o) : base(o) {}

	protected override XpItemModel GetCopy(XpItemModel o)
	{
		return new XpItemModel{
			RefId = o.RefId,
			Id = o.Id,
		};
	}
		
	/// <summary>
	/// The long RefId is cut to int for the hash, while HasObject compares the full value.
	/// </summary>
	protected override int HashCode()
	{
		return (int)actual.RefId;
	}
	
	protected override bool HasObject(XpItemModel obj)
	{
		return obj.RefId == actual.RefId;
	}
	
	protected override void RecordSnapshot()
	{
		recordable.RecordField("XpItem_RefId", actual.RefId);
		recordable.RecordField("XpItem_Id", actual.Id);
	}
	
	protected override void RecordChange()
	{
		recordable.RecordChange("XpItem_Id", copy.Id, actual.Id);
		
		if (recordable.HasRecords)
		{
			recordable.RecordField("XpItem_RefId", actual.RefId);
		}
	}
}
