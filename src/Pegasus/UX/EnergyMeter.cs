/*
 * Shows the Gas currency on screen: the current and maximum amount, the time until the next
 * recharge, and a bar that fills toward that recharge. Init must be called with the cashier first;
 * until then Update does nothing. Each frame it asks the cashier for the values, using the game
 * pipeline's time.
 */
using QuareTor.Sdk.Core;
using Pegasus.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX {
    public class EnergyMeter : MonoBehaviour
    {

        [SerializeField] TextMeshProUGUI _amount;
        [SerializeField] TextMeshProUGUI _timeLeft;
        [SerializeField] Image _energyBar;

        CashierModel _cashier;
        long _rechargeTime;

        public void Init(CashierModel cashier)
        {
            // The length of one recharge is read once here and used as the denominator for the
            // bar.
            _rechargeTime = cashier.GetRechargeTime(CurrencyType.Gas);
            _cashier = cashier;
        }

		private void Update()
		{
            if(_cashier != null)
            {
                long timeToCap = _cashier.GetTimeToNextRecharge(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time);
                if (timeToCap == 0)
                {
                    _timeLeft.text = string.Empty;
                    // When no recharge is pending, the bar is shown full and the timer text is
                    // cleared.
                    _energyBar.rectTransform.localScale = new Vector3(1, 1, 1);
                    _amount.text = _cashier.GetCurrencyAmount(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) + "/" + _cashier.GetCurrencyMax(7);
                }
                else
                {
                    _timeLeft.text = UXHelpers.FormatTime(timeToCap);
                    // Horizontal scale is the fraction of the current recharge already done.
                    // Example: with a 300 recharge and 120 left, the scale is 1 − 120/300 = 0.6.
                    _energyBar.rectTransform.localScale = new Vector3(1 - (float)timeToCap / _rechargeTime, 1, 1);
                    _amount.text = _cashier.GetCurrencyAmount(CurrencyType.Gas, SingletonMonoBehaviour<GameManager>.Instance.Pipeline.Time) + "/" + _cashier.GetCurrencyMax(7);
                }
            }
            
		}

	}
}
