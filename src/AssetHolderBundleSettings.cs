/*
 * Describes a settings asset, created from the asset menu, whose five flags choose which icon
 * holder bundles belong to the initial download. GetInitialDownloads turns the enabled flags into
 * bundle asset names. PreloadInstancesDownloadedAsInitial preloads the holder instances behind the
 * same flags. Both methods test the flags in the same order, so the preloaded holders match the
 * names in the download list.
 */
using System.Collections.Generic;
using UnityEngine;
using Pegasus.Utils;
using QuareTor.Sdk.Core;
using Pegasus.UX;
using Pegasus.Combat;

[CreateAssetMenu(fileName = "AssetBundleHolderSettings.asset", menuName = "Pegasus/Asset Bundle Holder Settings")]
public class AssetHolderBundleSettings : AssetHolder<AssetHolderBundleSettings>
{
    public bool includeCharacterRosterIcons = true;
    public bool includeMapLocationIcons = true;
    public bool includeGenericIcons = true;
    public bool includeStatEffectIcons = true;
    public bool includeSkillIcons = true;

    /// <summary>
    /// Adds names in a fixed order: roster, map location, generic, stat effect, skill. With every
    /// flag off it returns an empty list, not null.
    /// </summary>
    public List<string> GetInitialDownloads()
    {
        List<string> assetBundles = new List<string>();
        if (includeCharacterRosterIcons) { assetBundles.Add(Pegasus.Utils.AssetHolderBundle<CharacterRosterIconHolder>.GetAssetName()); }
        if (includeMapLocationIcons) { assetBundles.Add(Pegasus.Utils.AssetHolderBundle<MapLocationIconHolder>.GetAssetName()); }
        if (includeGenericIcons) { assetBundles.Add(Pegasus.Utils.AssetHolderBundle<GenericIconHolder>.GetAssetName()); }
        if (includeStatEffectIcons) { assetBundles.Add(Pegasus.Utils.AssetHolderBundle<CombatStatEffectIconHolder>.GetAssetName()); }
        if (includeSkillIcons) { assetBundles.Add(Pegasus.Utils.AssetHolderBundle<CombatSkillIconHolder>.GetAssetName()); }
        return assetBundles;
    }

    /// <summary>
    /// Preloads exactly the holders whose names GetInitialDownloads would return for the current
    /// flag values.
    /// </summary>
    public void PreloadInstancesDownloadedAsInitial()
    {
        if (includeCharacterRosterIcons) { Pegasus.Utils.AssetHolderBundle<CharacterRosterIconHolder>.PreloadInstance(); }
        if (includeMapLocationIcons) { Pegasus.Utils.AssetHolderBundle<MapLocationIconHolder>.PreloadInstance(); }
        if (includeGenericIcons) { Pegasus.Utils.AssetHolderBundle<GenericIconHolder>.PreloadInstance(); }
        if (includeStatEffectIcons) { Pegasus.Utils.AssetHolderBundle<CombatStatEffectIconHolder>.PreloadInstance(); }
        if (includeSkillIcons) { Pegasus.Utils.AssetHolderBundle<CombatSkillIconHolder>.PreloadInstance(); }
    }
}
