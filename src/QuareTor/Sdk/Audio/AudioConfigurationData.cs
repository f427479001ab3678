using QuareTor.Sdk.Core;
using UnityEngine;
using UnityEngine.Audio;

namespace QuareTor.Sdk.Audio
{
	/// <summary>
	/// An asset data class descibing the AudioManager's and AudioComponentManager's properties.
	/// </summary>
	public class AudioConfigurationData : AssetHolder<AudioConfigurationData>, IAudioAssetHolder
	{
		/// <summary>
		/// The default mixer.
		/// </summary>
		public AudioMixer AudioMixer;
		/// <summary>
		/// The default mixer group.
		/// </summary>
		public AudioMixerGroup DefaultAudioMixerGroup;
		/// <summary>
		/// The default music mixer group.
		/// </summary>
		public AudioMixerGroup DefaultMusicAudioMixerGroup;
		/// <summary>
		/// The default one shot mixer group
		/// </summary>
		public AudioMixerGroup DefaultOneShotMixerGroup;
		/// <summary>
		/// The default looping mixer group.
		/// </summary>
		public AudioMixerGroup DefaultLoopingMixerGroup;
		/// <summary>
		/// The default audio source settings.
		/// </summary>
		public AudioSourceSettings AudioSourceSettings;
		/// <summary>
		/// The amount of preallocated AudioSource.
		/// </summary>
		public int OneShotAudioSourcePoolSize = 10;
		/// <summary>
		/// The behaviour of the one shot pool when a component assets more audio sources than the pool consists of.
		/// </summary>
		public PoolOverloadMode OneShotPoolOverload = PoolOverloadMode.Steal;
		/// <summary>
		/// The amount of preallocated looping AudioSource.
		/// </summary>
		public int LoopingAudioSourcePoolSize = 10;
		/// <summary>
		/// The behaviour of the looping pool when a component asks more audio sources than the pool consists of.
		/// </summary>
		public PoolOverloadMode LoopingPoolOverload = PoolOverloadMode.Steal;
		/// <summary>
		/// How often the AudioComponentManager evaluates the component sources.
		/// </summary>
		public float AudioSourceEvaluationRateMs = 50.0f;
		/// <summary>
		/// How often the AudioComponentManager updates component source properties at runtime.
		/// </summary>
		public float RuntimeParameterUpdateRateMs = 50.0f; // Deprecated, not used anymore

		public void Init()
		{
			// Arguments follow the AudioSourceSettings constructor order, ending with a distance
			// of 500.
			AudioSourceSettings = new AudioSourceSettings(1f, 0f, AudioRolloffMode.Linear, 1f, 500f);
		}
	}
}
