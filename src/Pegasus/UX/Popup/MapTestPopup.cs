/*
 * Test popup that sets the map camera's static pan speed from typed text. It then swaps the setup
 * panel for a test panel that shows the speed, and clearing swaps them back.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model;
using Pegasus.Model.Character;
using Pegasus.UX.Popup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
  public class MapTestPopup : PopupBase
  {

    [SerializeField]
    private TMPro.TMP_InputField _inputText;
    [SerializeField]
    private TMPro.TextMeshProUGUI _panSpeedText;
    [SerializeField]
    private GameObject _setupRoot;
    [SerializeField]
    private GameObject _testRoot;

    public override void OnOpen()
    {
      _inputText.text = string.Empty;
    }

    public void OnSetSpeedButtonClicked()
    {
      // float.Parse uses the current culture and throws on text that is not a number, which leaves
      // the speed and the panels unchanged.
      MapCamera.sPanSpeed = float.Parse(_inputText.text);
      _panSpeedText.text = string.Format("Pan Speed: {0}", MapCamera.sPanSpeed);
      _setupRoot.SetActive(false);
      _testRoot.SetActive(true);
    }

    public void OnClearButtonClicked()
    {
      _setupRoot.SetActive(true);
      _testRoot.SetActive(false);
    }
  }
}
