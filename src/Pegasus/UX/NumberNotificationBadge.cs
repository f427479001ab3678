/*
 * Shows a number on a badge and hides the whole container when the number is zero; any other
 * value, negatives included, is shown as text.
 */
using TMPro;
using UnityEngine;

namespace Pegasus.UX
{
    public class NumberNotificationBadge : MonoBehaviour
    {
        [SerializeField] private GameObject _container;
        [SerializeField] private TextMeshProUGUI _numberText;

        public void Init(int number)
        {
            if (number == 0)
            {
                _container.SetActive(false);
            }
            else
            {
                _container.SetActive(true);
                _numberText.text = number.ToString();
            }
        }
    }
}
