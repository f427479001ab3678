/*
 * A popup that closes with a fade. A click plays the fade-out tween found by its id, and does
 * nothing when no tween or id is set. OnFadeOutEffectCompleted rewinds that tween so it can play
 * again. It then loads the dynamic case container model and, once that has loaded, returns to the
 * street and closes this popup.
 */
using DG.Tweening;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Model.Missions;
using UnityEngine;

namespace Pegasus.UX.Popup
{
	public class CaseCompletedPopup : PopupBase
	{
		[SerializeField] private DOTweenAnimation _fadeOutEffect;

		public override void OnOpen()
		{
			base.OnOpen();
		}

		public void OnClick() 
		{
			if (_fadeOutEffect != null && !string.IsNullOrEmpty(_fadeOutEffect.GetComponent<DOTweenAnimation>().id))
			{
				DOTween.Play(_fadeOutEffect.GetComponent<DOTweenAnimation>().id);
			}
		}

		public void OnFadeOutEffectCompleted() 
		{
			if (_fadeOutEffect != null && !string.IsNullOrEmpty(_fadeOutEffect.GetComponent<DOTweenAnimation>().id))
			{
				DOTween.Rewind(_fadeOutEffect.GetComponent<DOTweenAnimation>().id);
			}

			GameManager.Instance.Pipeline.LoadModel<CaseContainerModel>(
					GameManager.Instance.PegasusModel.CaseContainerDynamic,
					(CaseContainerModel caseContainerModel) =>
					{
						GameManager.Instance.ReturnToStreet();

						SingletonMonoBehaviour<PopupManager>.Instance.Close<CaseCompletedPopup>();
					}
				);
		}
	}
}
