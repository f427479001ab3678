using System.Linq;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Utils;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Pegasus.Tests
{
    /// <summary>
    /// Audio (job 29): the settings popup's music toggle mutes the mixer through AudioManager.SetMute
    /// and keeps the choice in PlayerPrefs, which GameManager's SetAudioSettings applies at the next
    /// start.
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

        private static float MixerValue(string parameter)
        {
            float value;
            Assert.True(AudioConfigurationData.Instance.AudioMixer.GetFloat(parameter, out value));
            return value;
        }
    }
}
