using Pegasus.UX.Popup;
using QuareTor.Sdk.UX.Popup;
using UnityEngine.UI;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// A new player: the character selection popup that GoToFirstLocation opens for a player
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
                PlayerCharacterSelectionPopup selection = game.WaitFor<PlayerCharacterSelectionPopup>();
                Assert.False(game.Popups.IsOpen<StreetHUD>());

                GameHarness.Field<TMPro.TMP_InputField>(selection, "_nameInput").text = "  Sam Spade ";
                selection.OnConfirmClicked();

                Assert.Equal("Sam Spade", player.Name);
                Assert.True(player.IsNameSetted);
                Assert.Equal("0001_Character_Alpha", player.PlayerCharacterId);
                Assert.False(game.Popups.IsOpen<PlayerCharacterSelectionPopup>());
                Assert.True(game.RunUntil(() => game.Popups.IsOpen<StreetHUD>()));

                game.Popups.Open<EnterNamePopup>(PopupManager.OpenFlags.Additive);
                EnterNamePopup enterName = game.WaitFor<EnterNamePopup>();
                GameHarness.Field<Text>(enterName, "_inputText").text = "Marlowe";
                enterName.OkClicked();

                Assert.Equal("Marlowe", player.Name);
                Assert.False(game.Popups.IsOpen<EnterNamePopup>());
            }
        }
    }
}
