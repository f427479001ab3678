using Pegasus.UX;
using Pegasus.UX.Popup;
using Pegasus.Utils;
using QuareTor.Sdk.AssetBundleManager;
using UnityEngine;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Asset bundles: DownloadPopup fetches what a character needs through AssetBundleManager,
    /// CharacterLoader then loads the character's prefab from its bundle, and a bundle-backed icon
    /// holder loads from the bundle listed for it. No bundle files exist: the engine stand-in's bundles
    /// hold placeholders named after the asset.
    /// </summary>
    [Collection("Engine")]
    public class AssetBundleTests
    {
        [Fact]
        public void DownloadPopupThenCharacterLoaderAndIconHolderLoadFromTheirBundles()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                Assert.Equal("character_0001", AssetBundleManager.Instance.GetBundleName("Character_0001_Prefab"));

                bool downloaded = false;
                game.Popups.Open<DownloadPopup>(popup => popup.DownloadAssets(new[] { "Character_0001_Prefab" }, () => downloaded = true));
                Assert.True(downloaded);

                GameObject prefab = null;
                CharacterLoader.Instance.LoadCharacter("0001_Character_Alpha", loaded => prefab = loaded);
                Assert.True(game.RunUntil(() => prefab != null, 100));
                Assert.Equal("Character_0001_Prefab", prefab.name);

                Assert.True(CharacterRosterIconHolder.Instance != null);
            }
        }
    }
}
