/*
 * Shows the name of the skill being used and triggers an animator state that varies by whether the
 * attacker is friendly.
 */
using UnityEngine;
using TMPro;

namespace Pegasus.UX.Popup
{
    public class CombatHUDAttackInfo : MonoBehaviour
    {
        [SerializeField] private Animator _attackInfoAnimator;
        [SerializeField] private TMP_Text _attackInfoText;

        /// <summary>
        /// Animator parameter hashes are computed once per instance, so each call avoids hashing
        /// the string.
        /// </summary>
        private readonly int anmShowAttackInfo = Animator.StringToHash("ShowAttackInfo");
        private readonly int anmIsAttackerFriendly = Animator.StringToHash("IsFriendly");

        private string _attackName = "Very Long Skill Name";

        void Awake()
        {
            // Writes the initial _attackName into the label before any skill has been shown.
            _attackInfoText.text = _attackName;
        }

        public void ShowAttackInfo(string attackName, bool isFriendly = true)
        {
            _attackInfoText.text = _attackName = attackName;

            // Sets the trigger and the friendly flag in the same call, so the animator sees both
            // on its next update.
            _attackInfoAnimator.SetTrigger(anmShowAttackInfo);
            _attackInfoAnimator.SetBool(anmIsAttackerFriendly, isFriendly);
        }
    }
}
