/*
 * Fills one leaderboard row's three text fields. Placement 3 shows as "3.", and the score is shown
 * with its default ToString form.
 */
using UnityEngine;
using TMPro;

namespace Pegasus.UX
{
    public class LeaderboardRowItem : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI _placement;

        [SerializeField]
        private TextMeshProUGUI _name;

        [SerializeField]
        private TextMeshProUGUI _score;

        public void Init(int placement, string name, long score)
        {
            _placement.text = placement + ".";
            _name.text = name;
            _score.text = score.ToString();
        }
    }
}
