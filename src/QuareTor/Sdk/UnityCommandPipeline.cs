/*
 * Creates a CommandPipeline hosted on a persistent Unity GameObject and drives its updates. Create
 * picks either an offline transport wired to the context's broker, shared-model and inbox services
 * or a web socket transport, names the platform, and can attach a recorder based on PlayerPrefs
 * settings. It then schedules PipelineUpdate once per second. Destroy and OnApplicationQuit log
 * out and dispose pipelines and remove their objects.
 */
using System;
using System.IO;
using UnityEngine;
using Brivatec.Sdk;

namespace QuareTor.Sdk
{
  public class UnityCommandPipeline : MonoBehaviour
  {
    private const string RECORDING_ENABLED = "CommandPipeline_Recording_Enabled";
    private const string RECORDING_PATH = "CommandPipeline_Recording_Path";

    private CommandPipeline _pipeline;
    private UnityCommandExecutionContext _context;
    private ICommandPipelineTransport _transport;

    private void PipelineUpdate()
    {
      _pipeline.Update();
    }

    /// <summary>
    /// On resume, runs an update at once instead of waiting for the next one-second tick.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
      if (!pause)
      {
        PipelineUpdate();
      }
    }

    public static CommandPipeline Create(string gameCode, string serverVersion, IClientGameEntryPoint game, bool offline)
    {
      BestHTTP.HTTPManager.Logger = null;

      var go = new GameObject("CommandPipeline");
      // Kept across scene loads so the pipeline and its repeating update survive scene changes.
      DontDestroyOnLoad(go);

      var pipelineComponent = go.AddComponent<UnityCommandPipeline>();
      pipelineComponent._context = new UnityCommandExecutionContext(offline);

      if (offline)
      {
        // Offline, the transport gets the context's concrete broker, shared-model and inbox
        // services plus this component.
        var brokerService = (UnityBrokerService) pipelineComponent._context.BrokerService;
        var inboxService = (UnityInboxService) pipelineComponent._context.InboxService;
        var sharedModelService = (UnitySharedModelService) pipelineComponent._context.SharedModelService;

        pipelineComponent._transport = new UnityOfflineTransport(brokerService, sharedModelService, inboxService, pipelineComponent);
      }
      else
      {
        pipelineComponent._transport = new UnityWebSocketTransport();
      }

      var logger = new UnityLoggingService("CommandPipeline");
      var storage = pipelineComponent._context.StorageService;

      // Any platform other than iOS, Android or an editor reports "Unknown".
      var platformOS = "Unknown";
      if (Application.platform == RuntimePlatform.IPhonePlayer)
      {
        platformOS = "iOS";
      }
      else if (Application.platform == RuntimePlatform.Android)
      {
        platformOS = "Android";
      }
      else if (Application.platform == RuntimePlatform.WindowsEditor ||
        Application.platform == RuntimePlatform.OSXEditor ||
        Application.platform == RuntimePlatform.LinuxEditor)
      {
        platformOS = "Unity Editor";
      }

      pipelineComponent._pipeline = new CommandPipeline(game, platformOS, pipelineComponent._context, storage, pipelineComponent._transport, logger);

      if (offline)
      {
        // No server keeps the shared models offline, so each change is saved on the device.
        pipelineComponent._pipeline.OnSharedModelChanged += storage.SaveModel;
      }

      // Recording is on only when the stored int is exactly 1; a missing key reads as 0.
      var enabled = PlayerPrefs.GetInt(RECORDING_ENABLED);
			if (enabled == 1)
			{
				var recordingPath = PlayerPrefs.GetString(RECORDING_PATH);

				if (!Directory.Exists(recordingPath))
				{
					Directory.CreateDirectory(recordingPath);
				}

				// Each run gets a new file named by UTC time: year, month, day, a hyphen, then
				// hours, minutes and seconds.
				var recordingFileName = Path.Combine(recordingPath, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss") + ".xml");
				// FileMode.Create overwrites a file of the same name, such as one from a run
				// started within the same second.
				var file = File.Open(recordingFileName, FileMode.Create);

				Debug.LogWarningFormat("Recording command pipeline to {0}", recordingFileName);

				var recorder = new CommandPipelineRecorder(game, file, pipelineComponent._pipeline.Time);
				pipelineComponent._pipeline.AddFilter(recorder);
			}

      // The first update comes after one second, then one every second; InvokeRepeating finds
      // PipelineUpdate by name, so renaming that method stops updates.
      pipelineComponent.InvokeRepeating("PipelineUpdate", 1.0f, 1.0f);

      return pipelineComponent._pipeline;
    }

    /// <summary>
    /// Handles only the first component whose pipeline matches; if none matches, nothing happens.
    /// </summary>
    public static void Destroy(CommandPipeline pipeline)
    {
      var pipelineComponents = FindObjectsOfType<UnityCommandPipeline>();

      foreach (var comp in pipelineComponents)
      {
        if (comp._pipeline == pipeline)
        {
          comp._pipeline.Logout();
          comp._pipeline.Dispose();

          Destroy(comp.gameObject);

          break;
        }
      }
    }

    /// <summary>
    /// Logs out and disposes the pipeline of each component found, skipping components that have no
    /// pipeline.
    /// </summary>
    private void OnApplicationQuit()
    {
      var pipelineComponents = FindObjectsOfType<UnityCommandPipeline>();

      foreach (var comp in pipelineComponents)
      {
        if (comp._pipeline == null)
          continue;

        comp._pipeline.Logout();
        comp._pipeline.Dispose();

        Destroy(comp.gameObject);
      }
    }
  }
}
