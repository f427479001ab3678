using Pegasus.UX.Popup;
using QuareTor.Sdk.UX.Popup;
using UnityEngine.UI;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// A new player (job 3): the character selection popup that GoToFirstLocation opens for a player
    /// without a name, and the enter-name popup, offline.
    /// </summary>
    [Collection("Engine")]
    public class NewPlayerTests
    {
        [Fact]
        public void ANewPlayerPicksACharacterAndANameThenRenames()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                Model.PlayerModel player = game.Model.Player;
                Assert.False(player.IsNameSetted);

                game.HostLocationScenes();
                game.GameManager.GoToFirstLocation();
                PlayerCharacterSelectionPopup selection = null;
                game.Popups.Get<PlayerCharacterSelectionPopup>(popup => selection = popup);
                Assert.NotNull(selection);
                Assert.False(game.Popups.IsOpen<StreetHUD>());

                selection.SetName("  Sam Spade ");
                selection.OnConfirmClicked();

                Assert.Equal("Sam Spade", player.Name);
                Assert.True(player.IsNameSetted);
                Assert.Equal("0001_Character_Alpha", player.PlayerCharacterId);
                Assert.False(game.Popups.IsOpen<PlayerCharacterSelectionPopup>());
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<StreetHUD>()));

                game.Popups.Open<EnterNamePopup>(PopupManager.OpenFlags.Additive);
                EnterNamePopup enterName = null;
                game.Popups.Get<EnterNamePopup>(popup => enterName = popup);
                GameHarness.Field<Text>(enterName, "_inputText").text = "Marlowe";
                enterName.OkClicked();

                Assert.Equal("Marlowe", player.Name);
                Assert.False(game.Popups.IsOpen<EnterNamePopup>());
            }
        }
    }
}
