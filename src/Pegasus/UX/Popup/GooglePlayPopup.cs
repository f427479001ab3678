/*
 * Sign-in prompt that stores two callbacks in Init. Each button runs its callback, if one was
 * given, and then closes the popup, so the popup closes even when Init was never called.
 */
using System;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.UX.Popup
{
	public class GooglePlayPopup : PopupBase
	{
		private Action _onConfirmSignIn;
		private Action _onDeclineSignIn;
		
		public void Init(Action onConfirmSignIn, Action onDeclineSignIn)
		{
			_onConfirmSignIn = onConfirmSignIn;
			_onDeclineSignIn = onDeclineSignIn;
		}

		public override void OnOpen()
		{
			base.OnOpen();
		}

		public void OnConfirmSignIn()
		{
			_onConfirmSignIn?.Invoke();
			PopupManager.Instance.Close<GooglePlayPopup>();
		}

		public void OnDeclineSignIn()
		{
			_onDeclineSignIn?.Invoke();
			PopupManager.Instance.Close<GooglePlayPopup>();
		}
	}
}
