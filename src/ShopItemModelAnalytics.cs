/*
 * Tracks a shop item's purchase count and availability for analytics, with RefId as the identity
 * in HashCode and HasObject. RecordSnapshot writes all four copied fields, and RecordChange
 * compares TimesBought and Available between copy and actual, tagging any records with both Id and
 * RefId.
 */
using System;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Shop;

public class ShopItemModelAnalytics : Analyzable<ShopItemModel>
{
    public ShopItemModelAnalytics(ShopItemModel o) : base(o)
    {
    }

    protected override ShopItemModel GetCopy(ShopItemModel o)
    {
        return new ShopItemModel()
        {
            RefId = o.RefId, Id = o.Id, TimesBought = o.TimesBought, Available = o.Available
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(ShopItemModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("ShopItem_RefId", actual.RefId);
        recordable.RecordField("ShopItem_Id", actual.Id);
        recordable.RecordField("ShopItem_TimesBought", actual.TimesBought);
        recordable.RecordField("ShopItem_Available", actual.Available);
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("ShopItem_TimesBought", copy.TimesBought, actual.TimesBought);
        // TimesBought goes to RecordDelta as well as RecordChange, with the same name and the same
        // old and new values; for example, 3 from copy and 5 from actual reach both calls.
        recordable.RecordDelta("ShopItem_TimesBought", copy.TimesBought, actual.TimesBought);
        recordable.RecordChange("ShopItem_Available", copy.Available, actual.Available);

        if (recordable.HasRecords)
        {
            recordable.RecordField("ShopItem_Id", actual.Id);
            recordable.RecordField("ShopItem_RefId", actual.RefId);
        }
    }
}
