using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Pegasus.Combat;
using Pegasus.FirstTimeUserExperience.Debug;
using Pegasus.Location;
using Pegasus.Model;
using Pegasus.Navigation;
using Pegasus.UX;
using Pegasus.UX.Popup;
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Pegasus.Tests
{
    /// <summary>
    /// Starts the game offline as example/ does (GameManager on a fresh engine stand-in) and
    /// drives frames. Tests that use the engine share the "Engine" collection, because the engine
    /// is static. All starts use one persistent folder per test run, because the game's content
    /// service, like Unity's persistentDataPath, lasts for the process; a new harness wipes the
    /// save in it (device token, PlayerPrefs, models) and keeps the content cache. Online, each
    /// player starts on its own device folder against the server stand-in.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public const int MaxFrames = 10000;

        public string Folder { get; }
        public GameManager GameManager { get; private set; }

        /// <summary>The model as the session first delivered it held a player (saved by an earlier start).</summary>
        public bool LoadedSavedPlayer { get; private set; }

        public PegasusModel Model
        {
            get { return GameManager.PegasusModel; }
        }

        public PopupManager Popups
        {
            get { return SingletonMonoBehaviour<PopupManager>.Instance; }
        }

        private static readonly string SharedFolder = Path.Combine(Path.GetTempPath(), "pegasus-tests-" + Environment.ProcessId);
        private readonly bool _newPlayer;
        private readonly int _serverPort;
        private readonly Action<SaveFoundPopup> _chooseSave;
        private bool _signedIn;
        private bool _saveChosen;

        /// <summary>A harness for a new player, or, given the folder of an earlier start, for its saved player.</summary>
        public GameHarness(string folder = null)
        {
            Folder = folder ?? SharedFolder;
            _newPlayer = folder == null;
        }

        /// <summary>
        /// A harness that starts online (BuildConfiguration.OfflineMode off) against the server
        /// stand-in on the given loopback port, on the device folder given. Its prompts are answered
        /// as a player would: sign in, and keep the current game when the account already holds
        /// another, unless chooseSave answers the save found; after a restore the player reloads
        /// when the game says so.
        /// </summary>
        public GameHarness(string folder, int serverPort, Action<SaveFoundPopup> chooseSave = null) : this(folder)
        {
            _serverPort = serverPort;
            _chooseSave = chooseSave;
        }

        /// <summary>Starts the game and runs frames until it has entered its first scene.</summary>
        public GameHarness Start()
        {
            return Start(null, HasEnteredFirstScene);
        }

        /// <summary>
        /// Starts the game with setUp run on the fresh engine before the GameManager is created (a
        /// debug build's BuildConfiguration, scenes to host), and runs frames until entered().
        /// </summary>
        public GameHarness Start(Action setUp, Func<bool> entered)
        {
            Engine.Reset();
            if (_newPlayer)
            {
                WipeSave();
            }
            Application.persistentDataPath = Folder;
            if (_serverPort != 0)
            {
                BuildConfiguration.Active.OfflineMode = false;
                BuildConfiguration.Active.ServerEndpoint = "127.0.0.1";
                BuildConfiguration.Active.ServerPort = (uint)_serverPort;
            }
            setUp?.Invoke();
            GameManager = new GameObject("GameManager").AddComponent<GameManager>();
            GameManager.gameObject.AddComponent<LoggingManager>();
            bool modelSeen = false;
            bool started = RunUntil(() =>
            {
                if (!modelSeen && GameManager.PegasusModel != null)
                {
                    modelSeen = true;
                    LoadedSavedPlayer = GameManager.PegasusModel.Player != null;
                }
                if (_serverPort != 0)
                {
                    AnswerOnlinePrompts();
                }
                return entered();
            });
            if (!started)
            {
                throw new InvalidOperationException("The game did not start as expected; last scene: " + SceneManager.LastLoadedSceneName
                    + ", loading state: " + GameManager.GetLoadingState());
            }
            return this;
        }

        /// <summary>
        /// The secondary authenticator's prompts of an online start. The account stand-in signs
        /// every device in as the same account, so from the second player on the server offers its save.
        /// </summary>
        private void AnswerOnlinePrompts()
        {
            GooglePlayPopup prompt = UnityEngine.Object.FindObjectOfType<GooglePlayPopup>();
            if (!_signedIn && prompt != null && Popups.IsOpen(prompt))
            {
                _signedIn = true;
                prompt.OnConfirmSignIn();
            }

            SaveFoundPopup saveFound = UnityEngine.Object.FindObjectOfType<SaveFoundPopup>();
            if (!_saveChosen && saveFound != null && Popups.IsOpen(saveFound))
            {
                _saveChosen = true;
                if (_chooseSave != null)
                {
                    _chooseSave(saveFound);
                }
                else
                {
                    saveFound.OnClickCurrent();
                    saveFound.OnClickConfirm();
                }
            }

            NotificationPopup restored = UnityEngine.Object.FindObjectOfType<NotificationPopup>();
            if (GameManager.GameWillRestart && restored != null && Popups.IsOpen(restored))
            {
                restored.OnButtonClicked();
            }
        }

        public bool HasEnteredFirstScene()
        {
            return SceneManager.LastLoadedSceneName == "RetirementScene" || Popups.IsOpen<StreetHUD>();
        }

        /// <summary>
        /// Goes on from the first scene to the street as a debug build does when the tutorial is
        /// skipped (FTUEDebugPopup's Skip: FTUE off, GoToFirstLocation), the character popup
        /// confirmed with a name, the location scene hosted (HostLocationScene), then frames until
        /// the StreetHUD is open.
        /// </summary>
        public GameHarness EnterStreet()
        {
            RunUntil(() => SceneManager.GetActiveScene().name == SceneManager.LastLoadedSceneName);
            HostLocationScenes();
            Popups.Open<FTUEDebugPopup>(PopupManager.OpenFlags.Additive, popup => popup.OnSkipClicked());
            RunUntil(() => Popups.IsOpen<PlayerCharacterSelectionPopup>() || Popups.IsOpen<StreetHUD>());
            Popups.Get<PlayerCharacterSelectionPopup>(popup =>
            {
                Field<TMPro.TMP_InputField>(popup, "_nameInput").text = "Tester";
                popup.OnConfirmClicked();
            });
            if (!RunUntil(() => Popups.IsOpen<StreetHUD>()))
            {
                throw new InvalidOperationException("The game did not enter the street; last scene: " + SceneManager.LastLoadedSceneName);
            }
            return this;
        }

        /// <summary>Runs frames until a popup of the type is open and returns it.</summary>
        public T WaitFor<T>(int maxFrames = 200) where T : PopupBase
        {
            T found = null;
            if (!RunUntil(() => { Popups.Get<T>(popup => found = popup); return found != null; }, maxFrames))
            {
                throw new InvalidOperationException(typeof(T).Name + " did not open");
            }
            return found;
        }

        /// <summary>
        /// Taps the street's first solo clue giver as a player does (pointer down, then up) and runs
        /// frames until its LocationCharacterPopup is open; returns the giver.
        /// </summary>
        public CharacterNode TapSoloClueGiver()
        {
            CharacterNode giver = null;
            if (!RunUntil(() => (giver = UnityEngine.Object.FindObjectsOfType<CharacterNode>().FirstOrDefault(node => node.SoloClue != null)) != null, 200))
            {
                throw new InvalidOperationException("The street has no solo clue giver");
            }
            giver.OnPointerDown();
            giver.OnMouseUp();
            WaitFor<LocationCharacterPopup>();
            return giver;
        }

        /// <summary>
        /// A StreetHUD on an inactive object, as the hub's prefab holds it before the street opens
        /// it: its buttons' handlers run without the street.
        /// </summary>
        public static StreetHUD InactiveHud()
        {
            GameObject hudObject = new GameObject("StreetHUD");
            hudObject.SetActive(false);
            return hudObject.AddComponent<StreetHUD>();
        }

        /// <summary>Moves the game's clock on, as time passing on the device does.</summary>
        public void AdvanceClock(TimeSpan time)
        {
            FieldInfo delta = typeof(Brivatec.Sdk.CommandPipeline).GetField("_utcDelta", BindingFlags.Instance | BindingFlags.NonPublic);
            delta.SetValue(GameManager.Pipeline, (long)delta.GetValue(GameManager.Pipeline) - (long)time.TotalMilliseconds);
        }

        /// <summary>
        /// From now on each location scene (Street_*) that loads is hosted by HostLocationScene, and
        /// what it holds goes when it unloads; the spinner scene gets its TransitionController.
        /// </summary>
        public void HostLocationScenes()
        {
            Dictionary<int, GameObject[]> hosted = new Dictionary<int, GameObject[]>();
            string spinnerScene = Path.GetFileNameWithoutExtension(Field<string>(GameManager.TransitionManager, "_spinnnerSceneName"));
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name.StartsWith("Street_"))
                {
                    hosted[scene.handle] = HostLocationScene();
                }
                else if (scene.name == spinnerScene && mode == LoadSceneMode.Additive)
                {
                    // The spinner scene, loaded once for the session, holds the travel transitions.
                    new GameObject("TransitionController").AddComponent<TransitionController>();
                }
            };
            SceneManager.sceneUnloaded += scene =>
            {
                if (hosted.Remove(scene.handle, out GameObject[] roots))
                {
                    Array.ForEach(roots, UnityEngine.Object.Destroy);
                }
            };
        }

        /// <summary>
        /// Builds what a location scene holds, as its load would: the camera rig, the street's
        /// navigation graph with one node a character spot and an exit node (Spawn, Escape), and
        /// the LocationController with its CharacterNode spots and its evidence spots.
        /// </summary>
        public GameObject[] HostLocationScene(int spots = 3)
        {
            GameObject camera = new GameObject("MainCamera");
            camera.AddComponent<MainCamera>();

            GameObject navigationObject = new GameObject("UnitNavigation");
            navigationObject.SetActive(false);
            UnitNavigation navigation = navigationObject.AddComponent<UnitNavigation>();
            UnitNavigationTagNames tags = UnitNavigationTagNames.Instance;
            for (int i = 0; i < spots; i++)
            {
                navigation.Nodes.Add(new UnitNavigation.Node { Name = "Spot" + i, Tags = tags.TagToMask("Default"), Position = new Vector3(i, 0, 0), Rotation = Quaternion.identity, Radius = 1, Connections = { spots } });
            }
            // The street's way in and out, joined to every spot: givers walk in from it and out to it.
            navigation.Nodes.Add(new UnitNavigation.Node { Name = "Exit", Tags = tags.TagsListToMask(new[] { "Spawn", "Escape" }), Position = new Vector3(-5, 0, 0), Rotation = Quaternion.identity, Radius = 1, Connections = Enumerable.Range(0, spots).ToList() });
            navigationObject.SetActive(true);

            LocationController location = new GameObject("LocationController").AddComponent<LocationController>();
            // The name tag prefab holds its text on a child; a giver walking out takes the tag away with it.
            new GameObject("Name").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(location.CharacterNamePrefab.transform, false);
            for (int i = 0; i < spots; i++)
            {
                GameObject spot = new GameObject("CharacterNode" + i);
                spot.transform.SetParent(location.transform, false);
                spot.AddComponent<UnitNavigator>();
                spot.AddComponent<CharacterNode>().NavigationNodeName = "Spot" + i;
                new GameObject("EvidenceSpot" + i).AddComponent<EvidenceSpot>().transform.SetParent(Field<Transform>(location, "EvidenceSpots"), false);
            }
            return new[] { camera, navigationObject, location.gameObject };
        }

        /// <summary>
        /// From now on, when the combat logic scene (Combat_Logic) loads on top of a battle scene,
        /// HostCombatScene builds what the two hold; the next Single load takes it away.
        /// </summary>
        public void HostCombatScenes()
        {
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name == "Combat_Logic")
                {
                    HostCombatScene();
                }
            };
        }

        /// <summary>
        /// Builds what a battle scene and Combat_Logic hold: the camera rig, the arena's navigation
        /// graph (for each team and wave a spawn node and five combat nodes, all joined), the input
        /// handler and the CombatVisualization, naming the music tracks the combat's end starts.
        /// </summary>
        public GameObject[] HostCombatScene()
        {
            GameObject camera = new GameObject("MainCamera");
            camera.AddComponent<MainCamera>();
            GameObject input = new GameObject("InputHandler");
            input.AddComponent<InputHandler>();

            GameObject navigationObject = new GameObject("UnitNavigation");
            navigationObject.SetActive(false);
            UnitNavigation navigation = navigationObject.AddComponent<UnitNavigation>();
            UnitNavigationTagNames tags = UnitNavigationTagNames.Instance;
            for (int team = 0; team < 2; team++)
            {
                for (int wave = 0; wave < 6; wave++)
                {
                    int teamWave = tags.TagToMask("Team" + (team + 1)) | tags.TagToMask("Wave" + (wave + 1));
                    for (int index = 0; index <= 5; index++)
                    {
                        navigation.Nodes.Add(new UnitNavigation.Node
                        {
                            Name = "Team" + team + "Wave" + wave + "Node" + index,
                            Tags = teamWave | tags.TagToMask(index == 0 ? "Spawn" : "Combat"),
                            CharacterIndex = index,
                            Position = new Vector3(index * 2, 0, team == 0 ? -5 - wave : 5 + wave),
                            Rotation = Quaternion.identity,
                            Radius = 1
                        });
                    }
                }
            }
            for (int i = 0; i < navigation.Nodes.Count; i++)
            {
                for (int j = 0; j < navigation.Nodes.Count; j++)
                {
                    if (i != j)
                    {
                        navigation.Nodes[i].Connections.Add(j);
                    }
                }
            }
            navigationObject.SetActive(true);

            GameObject combat = new GameObject("CombatVisualization");
            CombatVisualization visualization = combat.AddComponent<CombatVisualization>();
            typeof(CombatVisualization).GetField("_victoryMusicTrack", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(visualization, "Combat/Music/MUS_Victory");
            typeof(CombatVisualization).GetField("_defeatMusicTrack", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(visualization, "Combat/Music/MUS_Defeat");
            return new[] { camera, input, navigationObject, combat };
        }

        /// <summary>
        /// Gives a component's Button fields the ButtonAnalytics its prefab holds there (the
        /// stand-in fills a Button field with a plain Button), each on a child named after the field.
        /// </summary>
        public static T WithAnalyticsButtons<T>(T component) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType == typeof(Button) && !(field.GetValue(component) is ButtonAnalytics))
                    {
                        GameObject child = new GameObject(field.Name);
                        child.transform.SetParent(component.transform, false);
                        field.SetValue(component, child.AddComponent<ButtonAnalytics>());
                    }
                }
            }
            return component;
        }

        /// <summary>A serialized field of a component as its prefab or scene holds it.</summary>
        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Runs frames until done() or the frame limit; content and saves arrive from other threads on a later frame.</summary>
        public bool RunUntil(Func<bool> done, int maxFrames = MaxFrames)
        {
            for (int frame = 0; frame < maxFrames; frame++)
            {
                if (done())
                {
                    return true;
                }
                Engine.Frame();
                Thread.Sleep(1);
            }
            return done();
        }

        /// <summary>Quits as the app would (offline saves happen) and keeps the folder for another start.</summary>
        public void Quit()
        {
            Engine.Quit();
            Engine.Reset();
        }

        public void Dispose()
        {
            Engine.Reset();
            WipeSave();
        }

        private void WipeSave()
        {
            if (!Directory.Exists(Folder))
            {
                return;
            }
            foreach (string entry in Directory.GetFileSystemEntries(Folder))
            {
                if (Path.GetFileName(entry) == "ContentCache")
                {
                    continue;
                }
                if (Directory.Exists(entry))
                {
                    Directory.Delete(entry, true);
                }
                else
                {
                    File.Delete(entry);
                }
            }
        }
    }
}
