/*
 * Drives a radio call overlay: an Animator bool switches it on or off, a matching audio event
 * plays, and a sprite setter updates both images. Awake looks for an Animator on the same object
 * if none was assigned, then applies the default state. OnEnable reapplies the stored state to the
 * animator so that it holds after the object is disabled and re-enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Audio;

namespace Pegasus.UX
{
	public class RadiocallHelper : MonoBehaviour
	{
		#region Fields
		[Header("Required Components")]
		[SerializeField]
		[Tooltip("Animator required by RadiocallHelper. If it's not set in editor, it will try to get the animator from the GameObject this component is attached to in runtime.")]
		private Animator _animator = null;
		[SerializeField]
		[Tooltip("Image component for the radiocall image")]
		private Image _radiocallImage = null;
		[SerializeField]
		[Tooltip("Image component for the max radiocall effect image.")]
		private Image _radiocallEffectImage = null;

		[Header("Settings")]
		[SerializeField]
		[Tooltip("Sets the default state of the radio call, will it switch on Awake or is it staying off until otherwise told to switch on.")]
		private bool _isOnByDefault = true;

		[Header("Audio")]
		[SerializeField]
		private string _switchOnAudio = "Common/UI/UI_OpenSpecialMenuStereo";
		[SerializeField]
		private string _switchOffAudio = "Common/UI/UI_ClosePopUp";

		private bool _isOn = false;

		private readonly string _anmStartStateName = "Radiocall Start";
		private readonly string _anmEndStateName = "Radiocall End";
		private readonly int _anmRadiocallOn = Animator.StringToHash("RadiocallOn");
		#endregion

		#region Properties
		/// <summary>
		/// Sets the sprite of the radiocall images.
		/// </summary>
		public Sprite RadiocallSprite
		{
			set
			{
				if (_radiocallImage != null)
					_radiocallImage.sprite = value;
				if (_radiocallEffectImage != null)
					_radiocallEffectImage.sprite = value;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Acts only when the state changes, so repeated calls with the same value queue no further
		/// sound; the audio plays once the start or end animation state begins.
		/// </summary>
		public void Radiocall(bool isOn)
		{
			if (_isOn != isOn)
			{
				_isOn = isOn;
				AnimatorTrigger.WaitForStartOfAnimation(_animator, _isOn ? _anmStartStateName : _anmEndStateName, () => PlayAudio());
			}
		}

		/// <summary>
		/// Without an animator only the callback runs, and the callback is ignored when an animator
		/// exists. The bool is set only on an active object; otherwise OnEnable applies it later.
		/// </summary>
		public void SetOn(bool isOn, System.Action callback = null)
		{
			// Radiocall if animator is available
			if (_animator != null)
			{
				Radiocall(isOn);
				if (gameObject.activeSelf)
					_animator.SetBool(_anmRadiocallOn, _isOn);
				PlayAudio();
			}
			else if(callback != null)
			{
				callback();
			}
		}

		public void PlayAudio()
		{
			SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent(_isOn ? _switchOnAudio : _switchOffAudio);
		}
		#endregion

		#region Unity Calls
		private void Awake()
		{
			// Try and get animator if null
			if (_animator == null)
				_animator = gameObject.GetComponent<Animator>();

			Radiocall(_isOnByDefault);
		}

		private void OnEnable()
		{
			_animator.SetBool(_anmRadiocallOn, _isOn);
		}
		#endregion
	}
}
