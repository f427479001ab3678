/*
 * Drives the case button on the street HUD. UpdateVisualisation picks one ButtonStatus from the
 * case container and the current case, applies an optional override, and then
 * UpdateVisualisationForState switches on the matching containers, the target icon and the intel
 * progress. Entering the JoshiCalling status starts a coroutine that waits until a StreetHUD popup
 * is topmost before it plays a ringtone audio event. Leaving that status, clicking or disabling
 * the component stops the ringtone. Intel progress is drawn at once the first time, and is
 * animated from an earlier value once ForcePreviousIntelValue has set one.
 */
using System.Collections;
using DG.Tweening;
using QuareTor.Sdk.Audio;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model.Missions;
using Pegasus.UX.Popup;
using Pegasus.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pegasus.UX.Popup
{
	public class StreetHudCaseButton : MonoBehaviour
	{
		public enum ButtonStatus
		{
			None,
			GatherIntel,
			JoshiCalling,
			TargetLocated,
			NoActiveCaseNoAvailableCase,
		}

		[SerializeField]
		private GameObject _notification;

		[SerializeField]
		protected GameObject _activeCaseContainer;

		[SerializeField]
		protected GameObject _noActiveCaseContainer;

		[SerializeField]
		protected Image _target;

		[SerializeField]
		protected GameObject _unknownTarget;

		[SerializeField]
		protected GameObject _gatheringIntelContainer;

		[SerializeField]
		protected GameObject _joshiCallingContainer;

		[SerializeField]
		protected GameObject _joshiCallingFader;

		[SerializeField]
		protected GameObject _targetLocatedContainer;

		[SerializeField]
		protected TextMeshProUGUI _targetLocatedText;

		[Header("Gather Intel")]
		[SerializeField]
		private TextMeshProUGUI _intelAmountText;

		[SerializeField]
		private Image _intelBarFill;

		/// <summary>
		/// A value of -1 means there is no earlier intel value, so UpdateGatherIntelProgress sets
		/// the text and fill directly instead of animating them.
		/// </summary>
		private int _previousIntel = -1;
		private bool _isJoshiCalling;
		private CaseProgressionModel _case;
		private StreetHudCaseButton.ButtonStatus _status;

		[Header("Audio")]
		[SerializeField]
		private string _joshiCallRingtoneAudio = "Common/UI/SFX_UI_JoshiCalls";			

		/// <summary>
		/// Returns early when the state is unchanged, so repeated updates in the same status
		/// neither start another waiting coroutine nor send repeated stop events.
		/// </summary>
		private void JoshiCalling(bool isCalling)
		{
			if (_isJoshiCalling == isCalling) 
				return;
			
			_isJoshiCalling = isCalling;	
			if (_isJoshiCalling)
			{
				StartCoroutine(WaitTillTopmostPopup(typeof (StreetHUD), PlayRingtone));
				return;
			}

			SingletonMonoBehaviour<AudioEventManager>.Instance.StopEvent(_joshiCallRingtoneAudio);
		}

		public IEnumerator WaitTillTopmostPopup(System.Type type, System.Action callback)
		{
			// Compares the exact runtime type and polls once per frame, so the callback waits for
			// as long as any other popup is on top.
			while (SingletonMonoBehaviour<PopupManager>.Instance.FindTopmostPopup().GetType() != type)
				yield return null;

			callback.Invoke();
		}

		public void PlayRingtone()
		{
			// Checks _isJoshiCalling again because the call may have ended while the coroutine
			// waited, and skips playing if the event is already playing so the sound is not
			// layered.
			if (_isJoshiCalling && !SingletonMonoBehaviour<AudioEventManager>.Instance.IsEventPlaying(_joshiCallRingtoneAudio))
				SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_joshiCallRingtoneAudio);
		}			

		public void UpdateVisualisation(CaseContainerModel caseContainerModel, CaseProgressionModel currentCase, StreetHudCaseButton.ButtonStatus forceStatus = StreetHudCaseButton.ButtonStatus.None)
		{
			_case = currentCase;
			_status = StreetHudCaseButton.ButtonStatus.TargetLocated;

			// Asks the pipeline to check for available cases when the list is empty; the list is
			// read again below, so any ids the command adds count toward availability.
			if (caseContainerModel.AvailableCaseIds == null || caseContainerModel.AvailableCaseIds.Count == 0)
				SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ExecuteCommand (new CheckAvailableCasesCommand(caseContainerModel));

			bool availableExists = (caseContainerModel.AvailableCaseIds != null && caseContainerModel.AvailableCaseIds.Count > 0);

			// Priority is: a closed case with nothing available, then a new case that needs
			// unlocking, then the current case's intel and status; the TargetLocated set above is
			// always overwritten.
			if (_case.CaseClosed && !availableExists)
			{
				_status = StreetHudCaseButton.ButtonStatus.NoActiveCaseNoAvailableCase;
			}
			else if (caseContainerModel.NeedToUnlockNewCase())
			{
				_status = StreetHudCaseButton.ButtonStatus.JoshiCalling;
			}
			else
			{
				// Example: Intel 3 with a requirement of 5 on an open case gives GatherIntel;
				// Intel 5 with status JustGotFullIntel gives JoshiCalling.
				if (_case.Intel < _case.GetNextIntelRequirement(SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager) && !_case.CaseClosed)
					_status = StreetHudCaseButton.ButtonStatus.GatherIntel;
				else if (_case.Status == CaseProgressionModel.CaseStatus.JustGotFullIntel || _case.Status == CaseProgressionModel.CaseStatus.MissionJustCompleted)
					_status = StreetHudCaseButton.ButtonStatus.JoshiCalling;
				else
					_status = StreetHudCaseButton.ButtonStatus.TargetLocated;
			}

			// The override is applied before JoshiCalling runs, so a forced status also starts or
			// stops the ringtone.
			if (forceStatus != StreetHudCaseButton.ButtonStatus.None)
				_status = forceStatus;

			JoshiCalling(_status == ButtonStatus.JoshiCalling ? true : false);			

			UpdateVisualisationForState();
		}

		private void UpdateVisualisationForState()
		{
			if (_status == StreetHudCaseButton.ButtonStatus.GatherIntel)
				UpdateGatherIntelProgress();
			else if (_status == StreetHudCaseButton.ButtonStatus.TargetLocated)
				_targetLocatedText.text = Localization.Instance.GetText ("LOC_CASEFILES_STATUS_TARGET_LOCATED");
			
			_gatheringIntelContainer.SetActive(_status == StreetHudCaseButton.ButtonStatus.GatherIntel);
			_joshiCallingContainer.SetActive(_status == StreetHudCaseButton.ButtonStatus.JoshiCalling);

			if (_joshiCallingFader != null)
				_joshiCallingFader.SetActive(_status == StreetHudCaseButton.ButtonStatus.JoshiCalling);
			
			_targetLocatedContainer.SetActive(_status == StreetHudCaseButton.ButtonStatus.TargetLocated);
			_activeCaseContainer.SetActive(_status != StreetHudCaseButton.ButtonStatus.NoActiveCaseNoAvailableCase);
			_noActiveCaseContainer.SetActive(_status == StreetHudCaseButton.ButtonStatus.NoActiveCaseNoAvailableCase);

			if (_status == StreetHudCaseButton.ButtonStatus.NoActiveCaseNoAvailableCase) 
			{
				_target.gameObject.SetActive(false);
				_unknownTarget.gameObject.SetActive(false);
			} 
			else 
			{
				// In JoshiCalling the target and unknown-target objects keep whatever visibility
				// they had before.
				if (_status != StreetHudCaseButton.ButtonStatus.JoshiCalling) 
				{
					// Reveals the target when the mission before the current one is in the
					// revealed set for the current route; the icon shown is the first remaining
					// target id.
					bool needToReveal = _case.RevealedTargets [_case.Route].Contains (_case.CurrentMissionId - 1);

					if (needToReveal) 
					{
						var remainTargetIds = _case.GetRemainingTargetIds (SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);
						IconHolderAssetBundle<CharacterRosterIconHolder, BaseIconData>.AsyncSetIcon (_target, remainTargetIds [0]);
					}

					_target.gameObject.SetActive (needToReveal);
					_unknownTarget.gameObject.SetActive (!needToReveal);
				}
			}

			SetupNotification();
		}

		public void OnClick()
		{
			// Only stops the ringtone; _status stays JoshiCalling until the next
			// UpdateVisualisation.
			if (_status ==  StreetHudCaseButton.ButtonStatus.JoshiCalling) 
			{           
				JoshiCalling (false);
			}
		}

		private void SetupNotification()
		{
			_notification.SetActive(false);
		}

		public void UpdateGatherIntelProgress()
		{			
			// Example on first display: Intel 3 with a requirement of 5 shows "3/5" and a fill of
			// 0.6.
			int maxIntelForCurrentLevel = _case.GetNextIntelRequirement (SingletonMonoBehaviour<GameManager>.Instance.Pipeline.ContentManager);

			if (_previousIntel == -1) 
			{
				_intelAmountText.text = string.Format("{0}/{1}", _case.Intel, maxIntelForCurrentLevel);
				_intelBarFill.fillAmount = (float)(_case.Intel) / (float)maxIntelForCurrentLevel;
			} 
			else 
			{
				// Needs both animation effect components on these objects; previous 2, current 4
				// and requirement 5 animate the fill from 0.4 to 0.8.
				_intelAmountText.GetComponent<Pegasus.UX.Effects.TextNumberAnimationEffect> ().Animate (_previousIntel, _case.Intel, string.Format ("xxx/{0}", maxIntelForCurrentLevel));
				_intelBarFill.GetComponent<Pegasus.UX.Effects.ProgressBarAnimationEffect> ().Animate ((float)_previousIntel / (float)maxIntelForCurrentLevel, (float)_case.Intel / (float)maxIntelForCurrentLevel);
			}
		}

		/// <summary>
		/// After this is set, the next UpdateGatherIntelProgress animates from this value instead
		/// of drawing the result at once.
		/// </summary>
		public void ForcePreviousIntelValue(int intel)
		{
			_previousIntel = intel;
		}

		public void OnDisable()
		{
			JoshiCalling (false);
		}
	}
}
