/*
 * Shop row that redraws its labels when availability changes and polls a countdown every frame.
 * UpdateVisualization first lets the base class apply the availability, then fills the step, id,
 * price and description from the inherited _item and _definition. Update shows the timer only
 * while GetCountDown is positive.
 */
using Brivatec.Sdk.Analytics;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.Model.Shop;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
  public class MediumShopProductItem : ShopProductItemBase
  {
    [SerializeField]
    private TMPro.TextMeshProUGUI _currentStepText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _idText;
    

    [SerializeField]
    private TMPro.TextMeshProUGUI _priceText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _descriptionText;

    [SerializeField]
    private TMPro.TextMeshProUGUI _timerText;

    [SerializeField]
    private GameObject _timerRoot;


    public override void UpdateVisualization(ItemAvailability availability)
    {
      base.UpdateVisualization(availability);
      // The step number from the content manager is shifted by one for display, so step 0 reads
      // "1".
      _currentStepText.text = (_item.GetCurrentPurhcaseStepNumber(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) + 1).ToString();
      // Joins the definition id and the availability name with no separator, so CanPurchase
      // follows the id directly.
      _idText.text = _definition.ShopProductDefinitionId + availability.ToString();

      // The price is written only when the product can be purchased; otherwise the label keeps
      // whatever it showed before.
      if (availability == ItemAvailability.CanPurchase)
      {
        PurchaseStep step = _item.GetCurrentStep(_definition);
        _priceText.text = Localization.Instance.GetCurrencyAmount(step.CurrencyType, step.Cost);
      }

      _descriptionText.text = Localization.Instance.GetDescriptionOfShopProduct(_item);
    }

    public void Update()
    {
      long countDown = GetCountDown();
      UXHelpers.GameObjectSetActive(_timerRoot, countDown > 0);

      if (countDown > 0)
      {
        _timerText.text = UXHelpers.FormatTime(countDown);
      }
    }
  }
}
