/*
 * When it starts, turns off the main camera's game object and closes the StreetHUD popup.
 */
using UnityEngine;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus;
using Pegasus.UX.Popup;

public class DisableMainCameraUI : MonoBehaviour {
	void Start()
	{
		MainCamera.Instance.gameObject.SetActive( false);
		PopupManager.Instance.Close<StreetHUD>();
	}
}
