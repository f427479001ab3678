using QuareTor.Sdk.Core;
using UnityEngine;

namespace Pegasus.UX
{
    /// <summary>
    /// The debug builds' menu (prefab "DebugMenu" in Resources), created once by GameManager and
    /// kept across scenes. It offers a reload of the game and a reset of the player.
    /// </summary>
    public class DebugMenu : MonoBehaviour
    {
        public static DebugMenu Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public void OnReloadClicked()
        {
            SingletonMonoBehaviour<GameManager>.Instance.Reload();
        }

        /// <summary>
        /// Wipes the device token and the local storage, then reloads as a new player.
        /// </summary>
        public void OnResetPlayerClicked()
        {
            SingletonMonoBehaviour<GameManager>.Instance.ResetPlayer();
        }
    }
}
