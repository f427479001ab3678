/*
 * Tracks which evolution materials a container holds, as a ';'-joined string of material ref ids.
 * GetCopy rebuilds the Materials list with ToList, so the baseline list is a separate list from
 * the live one. RecordChange compares the id strings from copy and actual and appends the
 * container's RefId only when that comparison produced a record. HasObject and HashCode key on
 * RefId.
 */
using System.Linq;
using Brivatec.Sdk.Analytics;
using Pegasus.Model.Character;

public class EvolutionMaterialContainerModelAnalytics : Analyzable<EvolutionMaterialContainerModel>
{
    public EvolutionMaterialContainerModelAnalytics(EvolutionMaterialContainerModel o) : base(o)
    {
    }

    /// <summary>
    /// ToList gives null when Materials is null, and GetEvolutionMaterialRefIds needs a non-null
    /// list on both models.
    /// </summary>
    protected override EvolutionMaterialContainerModel GetCopy(EvolutionMaterialContainerModel o)
    {
        return new EvolutionMaterialContainerModel()
        {
            RefId = o.RefId,
            Materials = o.Materials?.ToList()
        };
    }

    protected override int HashCode()
    {
        return (int)actual.RefId;
    }

    protected override bool HasObject(EvolutionMaterialContainerModel obj)
    {
        return obj.RefId == actual.RefId;
    }

    protected override void RecordSnapshot()
    {
        recordable.RecordField("EvolutionMaterialContainer_RefId", actual.RefId);
        recordable.RecordField("EvolutionMaterialContainer_EvolutionMaterial_RefIds", GetEvolutionMaterialRefIds(actual));
    }

    protected override void RecordChange()
    {
        recordable.RecordChange("EvolutionMaterialContainer_EvolutionMaterial_RefIds", GetEvolutionMaterialRefIds(copy), GetEvolutionMaterialRefIds(actual));

        if (recordable.HasRecords)
        {
            recordable.RecordField("EvolutionMaterialContainer_RefId", actual.RefId);
        }
    }
    
    /// <summary>
    /// Joins the RefId of each non-null material with a trailing ';', in list order. Materials
    /// [RefId 2, RefId 8] give "2;8;", and a list holding only nulls gives an empty string.
    /// </summary>
    private string GetEvolutionMaterialRefIds(EvolutionMaterialContainerModel model)
    {
        string refIds = string.Empty;
        for (int i = 0; i < model.Materials.Count; i++)
        {
            if (model.Materials[i] != null)
            {
                refIds += model.Materials[i].RefId + ";";
            }
        }

        return refIds;
    }
}
