/*
 * Drives the single persistent main camera rig. It keeps one instance across scene loads, removes
 * other root objects tagged MainCamera, and exposes the post-processing components (SleekRender
 * bloom, depth of field, vignette, Amplify Color) through properties with private setters. Awake
 * loads the bloom settings asset and applies the scene's camera data. Later callers can push a
 * temporary override, which first stashes the current values so RestoreOverrideSceneCameraSettings
 * can write them back. View changes go through LookAt, FieldOfView, LocalPosition, SetFOV and
 * SetPullback, which keep the main, overlay and two FTUE cameras in step.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;
using RoboRyanTron.SceneReference;
using Pegasus.Map;
using QuareTor.Sdk.Core;
namespace Pegasus
{
	public class MainCamera : MonoBehaviour
	{
		[SerializeField]
		private UnityEngine.Camera _camera;
		[SerializeField]
		private UnityEngine.Animator	 _animator;
		[SerializeField]
		private UnityEngine.Camera _overlayCamera;
		[SerializeField]
		private UnityEngine.Camera _ftueCamera;
		[SerializeField]
		private UnityEngine.Camera _ftueUIOverlayCamera;
		[SerializeField]
		private SleekRender.SleekRenderPostProcess _sleekRender;
		[SerializeField]
		private DepthOfField			 _depthOfField;
		[SerializeField]
		private VignetteAndChromaticAberration _vignette;
		[SerializeField]
		private AmplifyColorEffect _amplifyColorEffect;

		/// <summary>
		/// Snapshot of the values in effect just before the latest override; only
		/// RestoreOverrideSceneCameraSettings reads it.
		/// </summary>
		private SceneCameraSettingsData _stashedCameraData;
		/// <summary>
		/// True between an override and its restore; it stops a restore with no prior override from
		/// writing the stash.
		/// </summary>
		bool				 _settingsOverridden;

		/// <summary>
		/// Set in Awake by the first instance; later instances hand their view to it and destroy
		/// themselves.
		/// </summary>
		public static MainCamera Instance { get; private set;}

		/// <summary>
		/// Applies the camera settings given directly. This can override the Scene-specific values. In order to revert the final values
		/// back to the Scene's settings, the original settings will be internally stashed. Must call RestoreOverrideSceneCameraSettings() to 
		/// do the original values.
		/// </summary>
		public void ApplyOverrideSceneCameraSettings(bool? vignetteEnabled=null, float? vignetteIntensity=null, float? vignetteChromaticAberration=null,
												  	bool? AmplifyColorEffectEnabled=null, float? amplifyColorEffectBlendAmount=null, Texture amplifyColorEffectLutTexture=null, Texture amplifyColorEffectLutBlendTexture=null,
													bool? depthOfFieldEnabled=null, float? depthOfFieldFocalLength=null, float? depthOfFieldFocalSize=null, 
													float? depthOfFieldAperture=null, float? depthOfFieldMaxBlurSize=null, Vector3? depthOfFieldFocalPosition=null,
														bool? bloomEnabled=null, float? bloomThreshold=null, float? bloomIntensity=null, Color bloomTint=new Color())
		{
			// The snapshot is taken on every call, so two overrides in a row stash the first
			// override's values, and a restore returns to those rather than to the scene's.
			StashCurrentSceneCameraSettings();

			// A parameter left null keeps the current value, so a caller can override one setting,
			// e.g. only vignetteIntensity: 0.5f, and leave all the others as they are.
			VignetteEnabled = vignetteEnabled != null ? vignetteEnabled.Value : VignetteEnabled;
			VignetteIntensity = vignetteIntensity != null ? vignetteIntensity.Value : VignetteIntensity;
			VignetteChromaticAberration = vignetteChromaticAberration != null ? vignetteChromaticAberration.Value : VignetteChromaticAberration;
			this.AmplifyColorEffectEnabled = AmplifyColorEffectEnabled != null ? AmplifyColorEffectEnabled.Value : this.AmplifyColorEffectEnabled;
			AmplifyColorEffectBlendAmount = amplifyColorEffectBlendAmount != null ? amplifyColorEffectBlendAmount.Value : AmplifyColorEffectBlendAmount;
			// Textures are reference types, so a null argument means no change rather than
			// clearing the LUT.
			AmplifyColorEffectLutTexture = amplifyColorEffectLutTexture != null ? amplifyColorEffectLutTexture : AmplifyColorEffectLutTexture;
			AmplifyColorEffectLutBlendTexture = amplifyColorEffectLutBlendTexture != null ? amplifyColorEffectLutBlendTexture : AmplifyColorEffectLutBlendTexture;

			DepthOfFieldEnabled = depthOfFieldEnabled != null ? depthOfFieldEnabled.Value : DepthOfFieldEnabled;
			DepthOfFieldFocalLength = depthOfFieldFocalLength != null ? depthOfFieldFocalLength.Value : DepthOfFieldFocalLength;
			DepthOfFieldFocalSize = depthOfFieldFocalSize != null ? depthOfFieldFocalSize.Value : DepthOfFieldFocalSize;
			DepthOfFieldAperture = depthOfFieldAperture != null ? depthOfFieldAperture.Value : DepthOfFieldAperture;
			DepthOfFieldMaxBlurSize = depthOfFieldMaxBlurSize != null ? depthOfFieldMaxBlurSize.Value : DepthOfFieldMaxBlurSize;
			DepthOfFieldFocalPosition = depthOfFieldFocalPosition != null ? depthOfFieldFocalPosition.Value : DepthOfFieldFocalPosition;

			BloomEnabled = bloomEnabled != null ? bloomEnabled.Value : BloomEnabled;
			BloomThreshold = bloomThreshold != null ? bloomThreshold.Value : BloomThreshold;
			BloomIntensity = bloomIntensity != null ? bloomIntensity.Value : BloomIntensity;
			// Color cannot be nullable here, so default(Color), which is transparent black
			// (0,0,0,0), stands for no change; that exact tint can therefore never be set through
			// this method.
			BloomTint = bloomTint != default(Color) ? bloomTint : BloomTint;

			_settingsOverridden = true;
		}

		/// <summary>
		/// See ApplyOverrideSceneCameraSettings
		/// </summary>
		public void RestoreOverrideSceneCameraSettings()
		{
			// Without a prior override nothing is written, and a second restore in a row does
			// nothing because the flag is cleared below.
			if(_settingsOverridden)
			{
				ApplySceneCameraSettings(_stashedCameraData);
				_settingsOverridden = false;
			}
		}

		/// <summary>
		/// Called internally when applying overridden settings.
		/// See ApplyOverrideSceneCameraSettings
		/// </summary>
		private void StashCurrentSceneCameraSettings()
		{
			// Reads go through the public getters, so the snapshot holds what the live components
			// currently use.
			_stashedCameraData.VignetteEnabled = VignetteEnabled;
			_stashedCameraData.VignetteIntensity = VignetteIntensity;
			_stashedCameraData.VignetteChromaticAberration = VignetteChromaticAberration;
			_stashedCameraData.AmplifyColorEffectEnabled = AmplifyColorEffectEnabled;
			_stashedCameraData.AmplifyColorEffectBlendAmount = AmplifyColorEffectBlendAmount;
			_stashedCameraData.AmplifyColorEffectLutTexture = AmplifyColorEffectLutTexture;
			_stashedCameraData.AmplifyColorEffectLutBlendTexture = AmplifyColorEffectLutBlendTexture;
			_stashedCameraData.DepthOfFieldEnabled = DepthOfFieldEnabled;
			_stashedCameraData.DepthOfFieldFocalLength = DepthOfFieldFocalLength;
			_stashedCameraData.DepthOfFieldFocalSize = DepthOfFieldFocalSize;
			_stashedCameraData.DepthOfFieldAperture = DepthOfFieldAperture;
			_stashedCameraData.DepthOfFieldMaxBlurSize = DepthOfFieldMaxBlurSize;
			_stashedCameraData.BloomEnabled = BloomEnabled;
			_stashedCameraData.BloomThreshold = BloomThreshold;
			_stashedCameraData.BloomIntensity = BloomIntensity;
			_stashedCameraData.BloomTint = BloomTint;
		}

		/// <summary>
		/// Writes every field of the data through the private setters. It leaves
		/// _settingsOverridden untouched, so a pending restore still reverts to the stash
		/// afterwards.
		/// </summary>
		public void ApplySceneCameraSettings(SceneCameraSettingsData sceneCameraSettingsData)
		{
			VignetteEnabled = sceneCameraSettingsData.VignetteEnabled;
			VignetteIntensity = sceneCameraSettingsData.VignetteIntensity;
			VignetteChromaticAberration = sceneCameraSettingsData.VignetteChromaticAberration;
			AmplifyColorEffectEnabled = sceneCameraSettingsData.AmplifyColorEffectEnabled;
			AmplifyColorEffectBlendAmount = sceneCameraSettingsData.AmplifyColorEffectBlendAmount;
			AmplifyColorEffectLutTexture = sceneCameraSettingsData.AmplifyColorEffectLutTexture;
			AmplifyColorEffectLutBlendTexture = sceneCameraSettingsData.AmplifyColorEffectLutBlendTexture;
			DepthOfFieldEnabled = sceneCameraSettingsData.DepthOfFieldEnabled;
			DepthOfFieldFocalLength = sceneCameraSettingsData.DepthOfFieldFocalLength;
			DepthOfFieldFocalSize = sceneCameraSettingsData.DepthOfFieldFocalSize;
			DepthOfFieldAperture = sceneCameraSettingsData.DepthOfFieldAperture;
			DepthOfFieldMaxBlurSize = sceneCameraSettingsData.DepthOfFieldMaxBlurSize;
			BloomEnabled = sceneCameraSettingsData.BloomEnabled;
			BloomThreshold = sceneCameraSettingsData.BloomThreshold;
			BloomIntensity = sceneCameraSettingsData.BloomIntensity;
			BloomTint = sceneCameraSettingsData.BloomTint;
		}

		/// <summary>
		/// Position and Rotation move this object's transform, whereas LocalPosition offsets each
		/// camera's own local position.
		/// </summary>
		public Vector3 Position
		{
			get { return transform.position; }
			set
			{
				transform.position = value;
			}
		}

		public Vector3 LocalPosition
		{
			get { return Camera.transform.localPosition; }
			set
			{
				// All four cameras get the same offset so the overlay and FTUE layers stay aligned
				// with the main view; the getter reads the main camera only.
				Camera.transform.localPosition = value;
				OverlayCamera.transform.localPosition = value;
				FTUECamera.transform.localPosition = value;
				FTUEUIOverlayCamera.transform.localPosition = value;
			}
		}

		public Quaternion Rotation
		{
			get { return transform.rotation; }
			set
			{
				transform.rotation = value;
			}
		}

		public UnityEngine.Camera Camera
		{
			get { return _camera;}
		}

		public UnityEngine.Camera FTUECamera
		{
			get { return _ftueCamera;}
		}

		public UnityEngine.Camera FTUEUIOverlayCamera
		{
			get { return _ftueUIOverlayCamera; }
		}
		public UnityEngine.Camera OverlayCamera
		{
			get { return _overlayCamera; }
		}

		public float FieldOfView
		{
			get { return Camera.fieldOfView; }
			set { 
				// Same fan-out as LocalPosition: each of the four cameras takes the value, while
				// the getter reports only the main camera's.
				Camera.fieldOfView = value;
				OverlayCamera.fieldOfView = value;
				FTUECamera.fieldOfView = value;
				FTUEUIOverlayCamera.fieldOfView = value;
			}
		}

		/// <summary>
		/// Bloom values live on the settings object that Awake assigns to the SleekRender
		/// component, not on the component itself; this setter writes without a change check.
		/// </summary>
		public bool BloomEnabled
		{
			get { return _sleekRender.settings.bloomEnabled; }
			private set { _sleekRender.settings.bloomEnabled = value; }
		}

		public float BloomThreshold
		{
			get { return _sleekRender.settings.bloomThreshold; }
			private set
			{ 
				// Mathf.Approximately skips writes within float tolerance, so re-applying the same
				// data leaves the value as it is; the other float setters below follow this
				// pattern.
				if (!Mathf.Approximately(_sleekRender.settings.bloomThreshold, value))
				{
					_sleekRender.settings.bloomThreshold = value;
				}
			}
		}

		public float BloomIntensity
		{
			get { return _sleekRender.settings.bloomIntensity; }
			private set
			{
				if (!Mathf.Approximately(_sleekRender.settings.bloomIntensity, value))
				{
					_sleekRender.settings.bloomIntensity = value;
				}
			}
		}

		public Color BloomTint
		{
			get { return _sleekRender.settings.bloomTint; }
			private set
			{
				if (_sleekRender.settings.bloomTint != value)
				{
					_sleekRender.settings.bloomTint = value;
				}
			}
		}

		public bool DepthOfFieldEnabled
		{
			get { return _depthOfField.enabled; }
			private set
			{ 
				// Writes only on a real change, like the other guarded setters; toggling enabled
				// runs the component's OnEnable or OnDisable.
				if (_depthOfField.enabled != value)
				{
					_depthOfField.enabled = value;
				}
			}
		}

		public float DepthOfFieldFocalLength
		{
			get { return _depthOfField.focalLength; }
			private set
			{ 
				if (!Mathf.Approximately(_depthOfField.focalLength, value))
				{
					_depthOfField.focalLength = value;
				}
			}
		}

		public float DepthOfFieldFocalSize
		{
			get { return _depthOfField.focalSize; }
			private set
			{ 
				if (!Mathf.Approximately(_depthOfField.focalSize, value))
				{
					_depthOfField.focalSize = value;
				}
			}
		}

		public float DepthOfFieldAperture
		{
			get { return _depthOfField.aperture; }
			private set
			{
				if (!Mathf.Approximately(_depthOfField.aperture, value))
				{
					_depthOfField.aperture = value;
				}
			}
		}

		public float DepthOfFieldMaxBlurSize
		{
			get { return _depthOfField.maxBlurSize; }
			private set
			{
				if (!Mathf.Approximately(_depthOfField.maxBlurSize, value))
				{
					_depthOfField.maxBlurSize = value;
				}
			}
		}

		public Vector3 DepthOfFieldFocalPosition
		{
			get { return _depthOfField.focalPosition; }
			private set
			{
				if (_depthOfField.focalPosition != value)
				{
					_depthOfField.focalPosition = value;
				}
			}
		}

		public bool VignetteEnabled
		{
			get { return _vignette.enabled; }
			private set
			{
				if (_vignette.enabled != value)
				{
					_vignette.enabled = value;
				}
			}
		}

		public float VignetteIntensity
		{
			get { return _vignette.intensity; }
			private set
			{
				if (!Mathf.Approximately(_vignette.intensity, value))
				{
					_vignette.intensity = value;
				}
			}
		}

		public float VignetteChromaticAberration
		{
			get { return _vignette.chromaticAberration; }
			private set
			{
				if (!Mathf.Approximately(_vignette.chromaticAberration, value))
				{
					_vignette.chromaticAberration = value;
				}
			}
		}

		public bool AmplifyColorEffectEnabled
		{
			// Reports false when no Amplify Color component is assigned, instead of reading a
			// missing reference.
			get { return _amplifyColorEffect != null && _amplifyColorEffect.enabled; }
			private set
			{
				if (_amplifyColorEffect.enabled != value)
				{
					_amplifyColorEffect.enabled = value; // will cause OnEnable/OnDisable to be called which will call Shader.EnableKeyword() and DisableKeyword()
				}
			}
		}

		public float AmplifyColorEffectBlendAmount
		{
			get { return _amplifyColorEffect.BlendAmount; }
			private set
			{
				if (!Mathf.Approximately(_amplifyColorEffect.BlendAmount, value))
				{
					_amplifyColorEffect.BlendAmount = value;
				}
			}
		}

		public Texture AmplifyColorEffectLutTexture
		{
			get { return _amplifyColorEffect.LutTexture; }
			private set
			{
				if (_amplifyColorEffect.LutTexture != value)
				{
					_amplifyColorEffect.LutTexture = value; 
				}
			}
		}

		public Texture AmplifyColorEffectLutBlendTexture
		{
			get { return _amplifyColorEffect.LutBlendTexture; }
			private set
			{
				if (_amplifyColorEffect.LutBlendTexture != value)
				{
					_amplifyColorEffect.LutBlendTexture = value; 
				}
			}
		}

		protected IEnumerator RemoveOtherCameras()
		{
			// this gives the scene time to load
			yield return null;
			// After the one-frame wait, the root objects of every loaded scene are scanned.
			for (int i = 0; i < SceneManager.sceneCount; i++)
			{
				Scene scene = SceneManager.GetSceneAt(i);
				var objects = scene.GetRootGameObjects();
				foreach (var go in objects)
				{
					// Only root objects are checked, so a tagged camera nested under another
					// object is left alone; each match is destroyed along with its whole
					// hierarchy.
					if (go.CompareTag("MainCamera") && go != this.gameObject)
					{
						Debug.LogWarning("Removing duplicate/competing main camera: " + scene.name + " / " + go.name);
						Destroy (go);
					}
				}
			}
		}

		public void PlaySkillEffect(int sequence)
		{
			if(_animator != null)
			{
				// The sequence number is set before the trigger fires, so both parameters are in
				// place when the animator next evaluates its transitions; nothing happens if no
				// Animator is assigned.
				_animator.SetInteger(_anmSkillSequence, sequence);
				_animator.SetTrigger(_anmBattleSkillEffectTrigger);
			}
		}

		/// <summary>
		/// Singleton setup: a later MainCamera passes its position, rotation, FOV, focal length and
		/// local offset to the existing instance before destroying itself.
		/// </summary>
		protected void Awake()
		{
			// we want to only ever have 1 instance of the MainCamera
			if (Instance != this && Instance != null)
			{
				// take over the settings from the one we are deleting
				Instance.LookAt(Position, Rotation, FieldOfView, DepthOfFieldFocalLength, LocalPosition);
				// destroy the new one
				Destroy(gameObject);
				// Return here so the duplicate does none of the setup below, which would replace
				// Instance and start another cleanup.
				return;
			}

			Instance = this;
			// Persistence keeps this instance across scene loads; the cleanup coroutine then
			// removes competing tagged cameras once the loaded scene has had a frame.
			DontDestroyOnLoad(gameObject);
			StartCoroutine(RemoveOtherCameras());

			// The bloom properties read this object, so it must be assigned before
			// ApplySceneCameraSettings below. Resources.Load returns null when the asset is
			// missing, and the as cast yields null for any other type.
			_sleekRender.settings = Resources.Load("SleekRenderSettings") as SleekRender.SleekRenderSettings;

			// The scene's SceneCameraSettings supplies the baseline values; without one, the
			// components keep what they were serialized with.
			Location.SceneCameraSettings sceneCameraSettings = FindObjectOfType<Location.SceneCameraSettings>();
			if (sceneCameraSettings != null)
			{
				ApplySceneCameraSettings(sceneCameraSettings.CameraData);
			}
			else
			{
				Debug.LogWarning("Scene Camera Settings -object not found in the scene!");
			}
		}

		/// <summary>
		/// Sets camera settings and overrides the defaults from the scene
		/// </summary>
		/// <param name="position"></param>
		/// <param name="rotation"></param>
		/// <param name="fieldOfView"></param>
		/// <param name="focalDistance"></param>
		public void LookAt(Vector3 position, Quaternion rotation, float fieldOfView, float focalDistance, Vector3 localPosition)
		{
			Position = position;
			Rotation = rotation;
			LocalPosition = localPosition;

			// Values below 1 count as unset. For example, LookAt(p, r, 0, 0, offset) with no
			// SceneCameraSettings instance ends with FieldOfView 45 and focal length 5.
			if (fieldOfView < 1)
			{
				// default to something safe
				fieldOfView = 45;
			}

			if (focalDistance < 1)
			{
				if (Location.SceneCameraSettings.Instance != null)
				{
					// When a scene settings instance exists, an unset focal distance falls back to
					// that scene's depth-of-field focal length.
					focalDistance = Location.SceneCameraSettings.Instance.CameraData.DepthOfFieldFocalLength;
				}
				else
				{
					// default to something safe
					focalDistance = 5;
				}
			}

			// FieldOfView fans out to all four cameras, and the focal length goes through the
			// guarded setter.
			FieldOfView = fieldOfView;
			DepthOfFieldFocalLength = focalDistance;
		}

		public void Disable()
		{
			// Only the main camera is switched; the overlay and FTUE cameras are left as they
			// were.
			_camera.enabled = false;
		}

		public void Enable()
		{
			_camera.enabled = true;
		}

		public void SetFOV(float fov)
		{
			// Same effect as the FieldOfView setter, but it writes the serialized fields directly.
			_camera.fieldOfView = fov;
			_overlayCamera.fieldOfView = fov;
			_ftueCamera.fieldOfView = fov;
			_ftueUIOverlayCamera.fieldOfView = fov;
		}

		public void SetPullback(float distance)
		{
			// Places each camera on its local z axis. For example, SetPullback(-10) puts all four
			// at (0, 0, -10) relative to their parents, discarding any x or y offset set through
			// LocalPosition.
			_camera.transform.localPosition = new Vector3(0.0f, 0.0f, distance);
			_overlayCamera.transform.localPosition = new Vector3(0.0f, 0.0f, distance);
			_ftueCamera.transform.localPosition = new Vector3(0.0f, 0.0f, distance);
			_ftueUIOverlayCamera.transform.localPosition = new Vector3(0.0f, 0.0f, distance);
		}


		/// <summary>
		/// The parameter names are hashed once, so PlaySkillEffect passes ints instead of hashing
		/// strings on each call.
		/// </summary>
		static readonly int _anmBattleSkillEffectTrigger = Animator.StringToHash("TriggerSkillEffect");
		static readonly int _anmSkillSequence = Animator.StringToHash("SkillSequence");
	}
}
