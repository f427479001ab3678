/*
 * Records analytics for a character inventory by flattening the RefIds of its entries into one
 * semicolon-separated string. That string is written on snapshot and compared copy-versus-actual
 * on change. Capacity and MaxCapacity are copied but never recorded.
 */
using System;
using System.Linq;

using Brivatec.Sdk.Analytics;

using Pegasus.Model.Character;

public class CharacterInventoryModelAnalytics : Analyzable<CharacterInventoryModel>
{
    public CharacterInventoryModelAnalytics(CharacterInventoryModel o) : base(o) { }

    protected override CharacterInventoryModel GetCopy(CharacterInventoryModel o)
    {
        // The null-conditional keeps a null inventory null in the copy instead of calling ToList
        // on it.
        return new CharacterInventoryModel()
        {
            RefId = o.RefId,
            Capacity = o.Capacity,
            MaxCapacity = o.MaxCapacity,
            Inventory = o.Inventory?.ToList()
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(CharacterInventoryModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("CharacterInventory_RefId", actual.RefId);

        recordable.RecordField("CharacterInventory_Character_RefIds", GetCharacterRefIds(actual));
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("CharacterInventory_Character_RefIds", GetCharacterRefIds(copy), GetCharacterRefIds(actual));

        // RefId is attached only when the inventory comparison left records.
        if (recordable.HasRecords)
        {
            recordable.RecordField("CharacterInventory_RefId", actual.RefId);

        }
    }

    private string GetCharacterRefIds(CharacterInventoryModel model)
    {
        var result = string.Empty;

        // Null entries are skipped; each other entry adds its RefId and a semicolon, e.g.
        // "12;40;".
        for (int i = 0; i < model.Inventory.Count; i++)
        {
            if (model.Inventory[i] != null)
            {
                result += model.Inventory[i].RefId + ";";
            }
        }

        return result;
    }
}
