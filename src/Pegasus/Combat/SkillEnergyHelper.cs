using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.Combat
{
    /// <summary>
    /// Shows a skill's energy cost as a row of pips: one pip per cost point, filled while the user
    /// has that much energy. Pips beyond the cost are hidden.
    /// </summary>
    public class SkillEnergyHelper : MonoBehaviour
    {
        [SerializeField]
        private Image[] _pips;
        [SerializeField]
        private Color _filledColor = Color.white;
        [SerializeField]
        private Color _emptyColor = Color.gray;

        public void Init(int energyCost, int energyAvailable)
        {
            for (int i = 0; i < _pips.Length; i++)
            {
                bool used = i < energyCost;
                _pips[i].gameObject.SetActive(used);
                if (used)
                {
                    _pips[i].color = i < energyAvailable ? _filledColor : _emptyColor;
                }
            }
        }
    }
}
