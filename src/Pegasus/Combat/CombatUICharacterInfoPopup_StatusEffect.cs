/*
 * Fills one status-effect row of the character info popup from plain values: the effect name,
 * either a turn count or an "Ending" label, an icon and background colour that load
 * asynchronously, and a stack count that is shown only when the effect has stacked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Combat
{
    public class CombatUICharacterInfoPopup_StatusEffect
        : MonoBehaviour
    {
        [SerializeField]
        private TMP_Text _name;
        [SerializeField]
        private Transform _durationTextContainer;
        [SerializeField]
        private TMP_Text _durationText;
        [SerializeField]
        private TMP_Text _durationCountText;
        [SerializeField]
        private TMP_Text _stackMultiplier;
        [SerializeField]
        private Transform _stackContainer;
        [SerializeField]
        private TMP_Text _stackCount;
        [SerializeField]
        private TMP_Text _stackCountDivider;
        [SerializeField]
        private Image _statusEffectIcon;
        [SerializeField]
        private Image _statusEffectIconBG;

        public void SetValues(string statusName, int duration, string iconId, int stackCount = 1)
        {
            _name.text = statusName;

            // A duration of 3 shows "3" beside "Turn(s)"; 0 or any negative value hides the count
            // and shows "Ending".
            bool noTurn = duration <= 0;
            if (!noTurn)    //If not infinite duration (zero will mean ending)
            {
                _durationCountText.gameObject.SetActive(true);
                _durationCountText.text = duration.ToString();
                _durationText.text = "Turn(s)";
            }
            else
            {
                _durationCountText.gameObject.SetActive(false);
                _durationText.text = "Ending";
            }

            // The icon and its background colour are applied inside the holder's Async callback,
            // so they can appear after SetValues has returned.
            CombatStatEffectIconHolder.AsyncSetStatEffectIcon(_statusEffectIcon, _statusEffectIconBG, iconId);

            // The default stack count of 1 hides both the count and the multiplier; 2 shows "2".
            // When hidden, the count text keeps its old value.
            bool useStack = stackCount > 1;
            if (useStack)
            {
                useStack = true;
                _stackCount.text = stackCount.ToString();
            }

            _stackCount.gameObject.SetActive(useStack);
            _stackMultiplier.gameObject.SetActive(useStack);
        }
    }
}
