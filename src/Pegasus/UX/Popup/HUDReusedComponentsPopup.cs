/*
 * Hosts a HUD case progression button that is shown in one of two modes and animated by the
 * DOTween id "HUDReusedCaseProgressionShow". Both public show methods set the button's analytics
 * interactable flag and then call ShowCaseProgressionButton, which activates the button, updates
 * it and replays the show tween from its start. Hiding plays the same tween backwards. Clicking
 * opens the case progression popup and closes this popup.
 */
namespace Pegasus.UX.Popup
{
	using DG.Tweening;
	using QuareTor.Sdk.Core;
	using QuareTor.Sdk.UX.Popup;
	using Pegasus.Model.Missions;
	using Pegasus.UX;
	using Pegasus.UX.Popup;
	using UnityEngine;

	public class HUDReusedComponentsPopup : PopupBase
	{	
		[SerializeField] private StreetHudCaseButton _caseProgressButton;
		[SerializeField] private GameObject _caseProgressButtonFullScreen;
		
		protected override void Awake()
		{
			base.Awake();
			// The button and its full-screen overlay start hidden until a show method runs.
			_caseProgressButton.gameObject.SetActive(false);
			_caseProgressButtonFullScreen.gameObject.SetActive(false);
		}

		public void ShowCaseProgressionButtonForIntelGathering(CaseContainerModel caseContainerModel, CaseProgressionModel currentCase, int oldIntelValue)
		{
			// The previous intel value is set before the button is updated, the analytics
			// component is made non-interactable, and the status is forced to GatherIntel.
			_caseProgressButton.ForcePreviousIntelValue(oldIntelValue);
			_caseProgressButton.GetComponent<ButtonAnalytics>().interactable = false;
			ShowCaseProgressionButton(caseContainerModel, currentCase, StreetHudCaseButton.ButtonStatus.GatherIntel);
		}
		
		public void ShowJoshiCalling(CaseContainerModel caseContainerModel, CaseProgressionModel currentCase)
		{
			_caseProgressButton.GetComponent<ButtonAnalytics>().interactable = true;
			ShowCaseProgressionButton(caseContainerModel, currentCase);
			// Only this mode activates the full-screen object; the intel mode leaves it as it was.
			_caseProgressButtonFullScreen.gameObject.SetActive(true);
		}

		private void ShowCaseProgressionButton(CaseContainerModel caseContainerModel, CaseProgressionModel currentCase, StreetHudCaseButton.ButtonStatus forceStatus = StreetHudCaseButton.ButtonStatus.None)
		{
			_caseProgressButton.gameObject.SetActive(true);
			_caseProgressButton.UpdateVisualisation(caseContainerModel, currentCase, forceStatus);
			
			// Rewinding before Play restarts the tween from its beginning even if it already
			// finished or was played backwards.
			DOTween.Rewind("HUDReusedCaseProgressionShow");
			DOTween.Play("HUDReusedCaseProgressionShow");
		}

		public void HideCaseProgressionButton()
		{
			// Only the tween is reversed; the button's GameObject stays active.
			DOTween.PlayBackwards("HUDReusedCaseProgressionShow");
		}
		
		public void OnCaseProgressionClicked()
		{
			SingletonMonoBehaviour<PopupManager>.Instance.Open<CaseProgressionPopup>(PopupManager.OpenFlags.Additive);
			SingletonMonoBehaviour<PopupManager>.Instance.Close<HUDReusedComponentsPopup>();
		}
	}
}
