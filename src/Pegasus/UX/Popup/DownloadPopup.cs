/*
 * Downloads asset bundles behind a prompt that shows the size and a Wi-Fi hint. DownloadAssets
 * fetches bundles needed later: when bytes are missing and the prompt is enabled, it waits for
 * OnContinuePressed; otherwise it downloads straight away. DownloadInitialAssets builds the
 * startup list through GetInitialAssets and downloads it, starting at once even when the prompt is
 * shown. Both paths store the mode and callback in fields that OnContinuePressed reads. They retry
 * a failed silent download by calling themselves again and share a PlayerPrefs flag that turns the
 * prompt off.
 */
using QuareTor.Sdk.AssetBundleManager;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace Pegasus.UX.Popup
{
    public class DownloadPopup : PopupBase
    {
        private enum DownloadMode
        {
            Initial,
            Additional
        }

        private const string c_laterDownloadTextKey = "LOC_UI_INSTRUCTION_LATER_DOWNLOAD";
        private const string c_initialDownloadTextKey = "LOC_UI_INSTRUCTION_INITIAL_DOWNLOAD";
        /// <summary>
        /// This flag is stored inverted: the default of 0 means show the prompt, and 1 means skip
        /// it.
        /// </summary>
        private const string c_showPopupKey = "SHOW_DOWNLOAD_POPUP_KEY";

        [SerializeField] private GameObject _hasWifi;
        [SerializeField] private GameObject _recommendWifi;
        [SerializeField] private Toggle _doNotShowAgain;
        [SerializeField] private TextMeshProUGUI _initialDownloadText;
        [SerializeField] private TextMeshProUGUI _laterDownloadText;
        [SerializeField] private Slider _progress;
        [SerializeField] private Button _continueButton;

        private Action _onDownloaded;
        private DownloadMode _downloadMode;
        private string[] _downloadAssets;

        private bool HasWifi
        {
            // Only local-area reachability counts as Wi-Fi here; mobile data does not.
            get { return Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork; }
        }

        private bool ShouldShowPopup
        {
            get { return PlayerPrefs.GetInt(c_showPopupKey, 0) == 0; }
            set { PlayerPrefs.SetInt(c_showPopupKey, value ? 0 : 1); }
        }

        private void OnEnable()
        {
            UpdateHasWiFi();
        }

        public void DownloadAssets(string[] assets, Action onDone)
        {
            ResetUI();
            // The size decides the path. Above 0 with the prompt enabled, the method waits for the
            // player; any other case downloads without the prompt.
            var downloadSize = AssetBundleManager.Instance.GetDownloadSizeForAssets(assets);
            _onDownloaded = onDone;

            if (downloadSize > 0)
            {
                if (ShouldShowPopup)
                {
                    UpdateLaterDownloadTexts(downloadSize);
                    // Stored for OnContinuePressed, which starts the download when the player
                    // confirms.
                    _downloadAssets = assets;
                    _downloadMode = DownloadMode.Additional;
                }
                else
                {
                    SingletonMonoBehaviour<PopupManager>.Instance.Close<DownloadPopup>();
                    // On failure the whole method runs again with the same arguments, which
                    // recomputes the size.
                    DownloadAdditionalAssetBundles(assets, success =>
                    {
                        if (success)
                            _onDownloaded();
                        else
                            DownloadAssets(assets, onDone);
                    });
                }
            }
            else
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Close<DownloadPopup>();
                // Even with nothing to fetch, the download call still runs, so onDone reaches the
                // caller through the same completion path.
                DownloadAdditionalAssetBundles(assets, success =>
                {
                    if (success)
                        _onDownloaded();
                    else
                        DownloadAssets(assets, onDone);
                });
            }
        }

        public void DownloadInitialAssets(Action onDone)
        {
            ResetUI();
            // The popup stays hidden until the asset list and size are known;
            // UpdateInitialDownloadTexts shows it again.
            SingletonMonoBehaviour<PopupManager>.Instance.SetVisible(this, false);
            _onDownloaded = onDone;
            UpdateHasWiFi();
            GetInitialAssets(assets =>
            {
                var downloadSize = AssetBundleManager.Instance.GetDownloadSizeForAssets(assets);
                if (downloadSize > 0)
                {
                    if (ShouldShowPopup)
                    {
                        _downloadMode = DownloadMode.Initial;
                        UpdateInitialDownloadTexts(downloadSize);
                        // The download starts immediately. The popup becomes visible and switches
                        // straight to the progress bar, because SetUIDownloading hides the size
                        // text and the continue button again.
                        OnContinuePressed();
                    }
                    else
                    {
                        DownloadInitialAssetBundles(success =>
                        {
                            if (success)
                                _onDownloaded();
                            else
                                DownloadInitialAssets(onDone);
                        });
                    }
                }
                else
                {
                    DownloadInitialAssetBundles(success =>
                    {
                        if (success)
                        {
                            // Needed because DownloadInitialAssetBundles does not close the popup
                            // when it finds nothing to download.
                            SingletonMonoBehaviour<PopupManager>.Instance.Close<DownloadPopup>();
                            _onDownloaded();
                        }
                        else
                            DownloadInitialAssets(onDone);
                    });
                }
            });
        }

        public void OnContinuePressed()
        {
            SetUIDownloading(true);

            switch (_downloadMode)
            {
                case DownloadMode.Additional:
                    DownloadAdditionalAssetBundles(_downloadAssets, success =>
                    {
                        if (success)
                        {
                            // The player's choice is saved only after a successful download. A
                            // ticked box turns the prompt off for later calls.
                            ShouldShowPopup = !_doNotShowAgain.isOn;
                            _onDownloaded();
                        }
                        else
                        {
                            // On failure the prompt text and continue button are shown again, so
                            // the player can retry.
                            SetUIDownloading(false);
                        }
                    });
                    break;

                case DownloadMode.Initial:
                    DownloadInitialAssetBundles(success =>
                    {
                        if (success)
                        {
                            if (HasWifi)
                            {
                                // With Wi-Fi, every uncached bundle is fetched in the background.
                                // This is not awaited: _onDownloaded runs right after it starts.
                                AssetBundleManager.Instance.DownloadAssetBundlesWhere(x => !x.Cached, () =>
                                {
                                    Debug.Log("Download all AssetBundles success");
                                }, Debug.LogError);
                            }
                            _onDownloaded();
                        }
                        else
                        {
                            SetUIDownloading(false);
                        }
                    });
                    break;
            }
        }

        private void UpdateInitialDownloadTexts(long size)
        {
            // Converts bytes to mebibytes as a double for the localized string; for example,
            // 52428800 bytes gives 50.0.
            var sizeInMB = (double)size / 1024 / 1024;
            _initialDownloadText.text = Localization.Instance.GetText(c_initialDownloadTextKey, sizeInMB);
            _initialDownloadText.gameObject.SetActive(true);
            // This also makes the popup visible again after DownloadInitialAssets hid it.
            SingletonMonoBehaviour<PopupManager>.Instance.SetVisible(this, true);
        }

        private void UpdateLaterDownloadTexts(long size)
        {
            var sizeInMB = (double)size / 1024 / 1024;
            _laterDownloadText.text =
                Localization.Instance.GetText(c_laterDownloadTextKey, sizeInMB);
            _laterDownloadText.gameObject.SetActive(true);
        }

        private void UpdateHasWiFi()
        {
            _hasWifi.SetActive(HasWifi);
            _recommendWifi.SetActive(!HasWifi);
        }

        private void DownloadAdditionalAssetBundles(string[] assets, Action<bool> done)
        {
            // On success the popup is closed and hidden before done is reported. Progress updates
            // drive the slider while the download runs.
            AssetBundleManager.Instance.DownloadAssetBundlesForAssets(assets, () =>
            {
                SingletonMonoBehaviour<PopupManager>.Instance.Close<DownloadPopup>();
                SingletonMonoBehaviour<PopupManager>.Instance.SetVisible(this, false);
                done(true);
            }, error => {
                Debug.LogError(error);
                done(false);
            }, progress => _progress.value = progress);
        }

        private void DownloadInitialAssetBundles(Action<bool> done)
        {
            // The asset list is rebuilt here, so the size is checked again. If nothing is missing,
            // success is reported without closing the popup.
            GetInitialAssets(assets =>
            {
                var downloadSize = AssetBundleManager.Instance.GetDownloadSizeForAssets(assets);
                if (downloadSize > 0)
                {
                    AssetBundleManager.Instance.DownloadAssetBundlesForAssets(assets, () =>
                    {
                        SingletonMonoBehaviour<PopupManager>.Instance.Close<DownloadPopup>();
                        SingletonMonoBehaviour<PopupManager>.Instance.SetVisible(this, false);
                        // done(true) is reported only after all loaded bundles have finished
                        // unloading.
                        AssetBundleManager.Instance.UnloadAllAssetBundles(true, () => done(true));
                    }, error =>
                    {
                        Debug.LogError(error);
                        done(false);
                    }, progress => _progress.value = progress);
                }
                else
                {
                    done(true);
                }
            });
        }

        /// <summary>
        /// Builds the startup list asynchronously. It collects prefab names for player characters,
        /// FTUE mission givers and enemies, plus FTUE arena locations and the holder's configured
        /// downloads, then adds the current location scene once the location model has loaded.
        /// </summary>
        public static void GetInitialAssets(Action<string[]> assetList)
        {
            var assets = new List<string>();

            var gameConfig = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                .GetContent<ConfigList>("BinaryGed/ConfigList")[0];
            var characterList = gameConfig.GetPlayerCharacters();
            var ftueBattlesData = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                .GetContent<FTUEBattlesList>("BinaryGed/FTUEBattlesList");
            var initialBattleScenes = ftueBattlesData.Select(x => x.ArenaLocation)
                .Concat(ftueBattlesData.Select(x => $"Character_{x.MissionGiverID.GetCharacterVisualId().Substring(0, 4)}_Prefab"))
                .Concat(ftueBattlesData.SelectMany(x => x.GetEnemyID()).Select(x => $"Character_{x.GetCharacterVisualId().Substring(0, 4)}_Prefab"));
            var characterVisualIds = characterList.Select(x => $"Character_{x.GetCharacterVisualId().Substring(0, 4)}_Prefab").Concat(initialBattleScenes);
            assets.AddRange(characterVisualIds);
            assets.AddRange(AssetHolder<AssetHolderBundleSettings>.Instance.GetInitialDownloads());

            // assetList is called from this subscription's callback, not before this method
            // returns.
            SingletonMonoBehaviour<GameManager>.Instance.SubscribeToModelLoading(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.LocationModelDynamic,
                (model) =>
                {
                    var mapLocationList = SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager
                        .GetContent<MapLocationsList>("BinaryGed/MapLocationsList");
                    // The current location id must be in the list, because Find returns null when
                    // nothing matches.
                    var locationScene = mapLocationList.Find(item => item.Id == model.CurrentLocationId).LocationScene;
                    assets.Add(locationScene);

                    // Duplicates are removed before the list is handed over, such as a character
                    // that appears both as a player and as an enemy.
                    var finalAssetList = assets.Distinct().ToArray();
                    assetList(finalAssetList);
                });
        }

        public void OnShowPopupToggleChanged(bool newValue)
        {
            // Writes the flag directly: true keeps the prompt and false turns it off.
            ShouldShowPopup = newValue;
        }

        private void SetUIDownloading(bool downloading)
        {
            // Only the text for the current mode is shown, and only while idle. The continue
            // button and the progress bar are never visible together.
            _initialDownloadText.gameObject.SetActive(!downloading && _downloadMode == DownloadMode.Initial);
            _laterDownloadText.gameObject.SetActive(!downloading && _downloadMode == DownloadMode.Additional);
            _continueButton.gameObject.SetActive(!downloading);
            _progress.gameObject.SetActive(downloading);
        }

        private void ResetUI()
        {
            _initialDownloadText.gameObject.SetActive(false);
            _continueButton.gameObject.SetActive(true);
            _laterDownloadText.gameObject.SetActive(false);
            _progress.gameObject.SetActive(false);
            // When the prompt is turned off, the popup's visibility is left unchanged rather than
            // set to shown.
            if (ShouldShowPopup)
                SingletonMonoBehaviour<PopupManager>.Instance.SetVisible(this, true);
        }
    }
}
