using System;
using Pegasus.Model;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// One reward shown as an icon and an amount. Init with null shows the slot empty; an
    /// unavailable reward is dimmed.
    /// </summary>
    public class RewardItem : MonoBehaviour
    {
        [SerializeField] private Image _icon;
        [SerializeField] private TextMeshProUGUI _amountText;
        [SerializeField] private GameObject _unavailableOverlay;

        public Model.RewardItem Reward { get; private set; }

        public void Init(Model.RewardItem reward)
        {
            Reward = reward;

            if (reward == null)
            {
                _amountText.text = string.Empty;
                return;
            }

            _amountText.text = reward.RewardAmount > 1 ? "x" + reward.RewardAmount : string.Empty;

            switch (reward.RewardType)
            {
                case ItemType.Currency:
                    CurrencyType currency;
                    if (Enum.TryParse(reward.RewardId, out currency))
                    {
                        GenericIconHolder.AsyncSetCurrencyIcon(_icon, currency);
                    }
                    break;
                case ItemType.Intel:
                    GenericIconHolder.AsyncSetIcon(_icon, GenericIconHolder.CurrencyIconIntel);
                    break;
                case ItemType.Character:
                    CharacterRosterIconHolder.AsyncSetIcon(_icon, CharacterHelpers.GetCharacterVisualId(reward.RewardId));
                    break;
                default:
                    GenericIconHolder.AsyncSetIcon(_icon, reward.RewardType.ToString());
                    break;
            }

            SetAvailability(true);
        }

        public void SetAvailability(bool available)
        {
            _unavailableOverlay.SetActive(!available);
        }
    }
}
