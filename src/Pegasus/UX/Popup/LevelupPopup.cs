using System;
using Pegasus.Model;
using Pegasus.Utils;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using TMPro;
using UnityEngine;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// Tells the player the level reached and the feature it unlocks, if any. Closing it marks the
    /// pending levels shown and runs the opener's callback.
    /// </summary>
    public class LevelupPopup : PopupBase
    {
        [SerializeField] private TextMeshProUGUI _levelText;
        [SerializeField] private GameObject _featureRoot;
        [SerializeField] private TextMeshProUGUI _featureText;

        private Action _onClosed;

        public void Init(int level, Action onClosed)
        {
            _onClosed = onClosed;
            _levelText.text = level.ToString();

            LevelupFeature feature = PlayerLevelFeatures.GetLevelupFeaturesForLevel(
                SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager, level);
            _featureRoot.SetActive(feature != LevelupFeature.None);
            _featureText.text = feature != LevelupFeature.None ? feature.ToString() : string.Empty;
        }

        public void ButtonCloseClick()
        {
            SingletonMonoBehaviour<PopupManager>.Instance.Close<LevelupPopup>();
        }

        public override void OnClose()
        {
            base.OnClose();
            SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand(new ShowPendingLevelsCommand(SingletonMonoBehaviour<GameManager>.Instance.PegasusModel.Player));
            Action onClosed = _onClosed;
            _onClosed = null;
            onClosed?.Invoke();
        }
    }
}
