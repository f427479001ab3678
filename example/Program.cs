// The start: does Unity's part for the game's first scene and no more. It sets the engine
// stand-in's paths, creates the GameManager object as the first scene would, and runs frames
// until the game has entered its first scene (or a frame limit passes), then quits so that
// offline saves happen.
//
//   dotnet run --project example [persistent-data-folder] [max-frames] [--online PORT]
//
// With --online the game runs against the server stand-in (stubs/GameServer) on 127.0.0.1:PORT
// instead of offline; the Google Play sign-in prompt it shows on the way is declined, as a
// player choosing "not now" would.
//
// The persistent data folder (device token, PlayerPrefs, saved models) defaults to example/run
// under the working directory; a second run with the same folder loads the saved player.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Pegasus;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int online = Array.IndexOf(args, "--online");
            if (online >= 0)
            {
                BuildConfiguration.Active.OfflineMode = false;
                BuildConfiguration.Active.ServerEndpoint = "127.0.0.1";
                BuildConfiguration.Active.ServerPort = uint.Parse(args[online + 1]);
                args = args.Where((arg, i) => i != online && i != online + 1).ToArray();
            }
            string persistentDataPath = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "example", "run");
            int maxFrames = args.Length > 1 ? int.Parse(args[1]) : 10000;

            Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
            Console.WriteLine("Persistent data: " + Application.persistentDataPath);
            Console.WriteLine("Streaming assets: " + Application.streamingAssetsPath);

            // The loading steps are logged by GameManager at Debug level.
            LogManager.GetLogger<GameManager>().SetLogLevel(LogLevel.Debug);

            // The first scene's object: the GameManager, and beside it the LoggingManager that sends
            // client analytics each frame.
            GameManager gameManager = new GameObject("GameManager").AddComponent<GameManager>();
            gameManager.gameObject.AddComponent<LoggingManager>();

            bool? savedPlayer = null;
            bool entered = false;
            for (int frame = 0; frame < maxFrames && !entered; frame++)
            {
                Engine.Frame();
                GooglePlayPopup signIn = UnityEngine.Object.FindObjectOfType<GooglePlayPopup>();
                if (signIn != null && SingletonMonoBehaviour<PopupManager>.Instance.IsOpen(signIn))
                {
                    Console.WriteLine("Declining the Google Play sign-in prompt.");
                    signIn.OnDeclineSignIn();
                }
                if (savedPlayer == null && gameManager.PegasusModel != null)
                {
                    // The session has just delivered the model: a player in it was saved by an
                    // earlier run; otherwise the game creates one.
                    savedPlayer = gameManager.PegasusModel.Player != null;
                }
                entered = HasEnteredFirstScene();
                // Content and saves are read on other threads and delivered on a later frame; a
                // short pause per frame lets them arrive within the frame limit.
                Thread.Sleep(1);
            }

            Console.WriteLine();
            Console.WriteLine("Offline mode: " + BuildConfiguration.Active.OfflineMode);
            Console.WriteLine("Frames: " + Time.frameCount);
            if (gameManager.PegasusModel != null && gameManager.PegasusModel.Player != null)
            {
                Console.WriteLine("Player: " + (savedPlayer == true ? "loaded the saved player" : "created a new player")
                    + ", id " + gameManager.Pipeline.PublicId
                    + ", name '" + gameManager.PegasusModel.Player.Name + "'"
                    + ", level " + gameManager.PegasusModel.Player.Level);
            }
            else
            {
                Console.WriteLine("Player: none");
            }
            Console.WriteLine("Scene requested: " + (SceneManager.LastLoadedSceneName ?? "none"));
            Console.WriteLine("Loading state: " + gameManager.GetLoadingState());
            Console.WriteLine(entered ? "Entered the first scene." : "Did not enter the first scene within " + maxFrames + " frames.");

            Engine.Quit();
            return entered ? 0 : 1;
        }

        /// <summary>
        /// The first scene is the retirement scene (while the tutorial asks for it) or the first
        /// location, entered once its HUD is open.
        /// </summary>
        public static bool HasEnteredFirstScene()
        {
            return SceneManager.LastLoadedSceneName == "RetirementScene"
                || SingletonMonoBehaviour<PopupManager>.Instance.IsOpen<StreetHUD>();
        }
    }
}
