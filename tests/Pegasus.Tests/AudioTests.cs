using System.Linq;
using Pegasus.Location;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Pegasus.Tests
{
    /// <summary>
    /// Audio: the settings popup's music toggle mutes the mixer through AudioManager.SetMute
    /// and keeps the choice in PlayerPrefs, which GameManager's SetAudioSettings applies at the next
    /// start; an event of the shipped AudioEventHolder plays on an AudioSource and ends.
    /// </summary>
    [Collection("Engine")]
    public class AudioTests
    {
        [Fact]
        public void MusicToggleMutesTheMixerAndTheNextStartKeepsItMuted()
        {
            using (GameHarness game = new GameHarness().Start())
            {
                Assert.Equal(0f, MixerValue("MusicVolume"));

                SettingsPopup settings = null;
                game.Popups.Open<SettingsPopup>(popup => settings = popup);
                settings.GetComponentsInChildren<Toggle>(true).Single(toggle => toggle.name == "_musicToggle").isOn = false;
                settings.ToggleMusicClick();

                Assert.Equal(-80f, MixerValue("MusicVolume"));
                Assert.Equal(0, PlayerPrefs.GetInt(NGPlayerPrefs.S_MusicKey, 1));
                game.Quit();

                new GameHarness(game.Folder).Start();
                Assert.Equal(-80f, MixerValue("MusicVolume"));
                Assert.Equal(0f, MixerValue("SFXVolume"));
            }
        }

        [Fact]
        public void TappingAStreetCharacterPlaysItsSoundUntilItEndsAndTheEffectsToggleMutesIt()
        {
            using (GameHarness game = new GameHarness().Start().EnterStreet())
            {
                CharacterNode giver = null;
                Assert.True(game.RunUntil(() => (giver = Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 200));
                giver.OnPointerDown();
                giver.OnMouseUp();

                // The event plays its component's blank clip on a one-shot source of the effects
                // group; the clip lasts 0 s, so the next evaluation of the sources ends the event.
                AudioEvent whoosh = AudioEventManager.Instance.PlayingEvents.Single(e => e.DefinitionID == "Street/SFX/SFX_SelectCharacterWhoosh");
                AudioSource source = whoosh.PlayingComponents.Single().Source;
                Assert.True(source.isPlaying && source.clip != null);
                Assert.Same(AudioConfigurationData.Instance.DefaultOneShotMixerGroup, source.outputAudioMixerGroup);
                Assert.True(game.RunUntil(() => !AudioEventManager.Instance.PlayingEvents.Contains(whoosh), 200));
                Assert.Empty(whoosh.PlayingComponents);

                game.Popups.Open<SettingsPopup>(settings =>
                {
                    settings.GetComponentsInChildren<Toggle>(true).Single(toggle => toggle.name == "_effectsToggle").isOn = false;
                    settings.ToggleEffectsClick();
                });
                Assert.Equal(-80f, MixerValue("SFXVolume"));
            }
        }

        private static float MixerValue(string parameter)
        {
            float value;
            Assert.True(AudioConfigurationData.Instance.AudioMixer.GetFloat(parameter, out value));
            return value;
        }
    }
}
