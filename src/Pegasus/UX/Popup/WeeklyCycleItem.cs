using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
    /// <summary>
    /// One day of the daily-dungeon week: its number, its colours and the evolution materials it
    /// rewards.
    /// </summary>
    public class WeeklyCycleItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _dayText;

        [SerializeField] private Image _background;

        [SerializeField] private GameObject _selectedIndicator;

        [SerializeField] private Image[] _rewardImages;

        /// <summary>
        /// day is 0-based and shown from 1. Reward images left over are hidden.
        /// </summary>
        public void Init(bool selected, Color textColor, Color imageColor, List<Sprite> rewardSprites, int day)
        {
            _dayText.text = (day + 1).ToString();
            _dayText.color = textColor;
            _background.color = imageColor;
            _selectedIndicator.SetActive(selected);

            for (int i = 0; i < rewardSprites.Count && i < _rewardImages.Length; i++)
            {
                _rewardImages[i].sprite = rewardSprites[i];
                _rewardImages[i].gameObject.SetActive(true);
            }

            for (int i = rewardSprites.Count; i < _rewardImages.Length; i++)
            {
                _rewardImages[i].gameObject.SetActive(false);
            }
        }
    }
}
