/*
 * Runs the Google Play sign-in flow on top of SecondaryAuthenticatorManager, adding popups and
 * GameManager flags. AutoLogin signs in without asking when an earlier login left the auto flag
 * set. AskLogin opens a GooglePlayPopup whose accept and decline callbacks call Login or Logout.
 * After sign-in, a non-empty restore token opens SaveFoundPopup, where the player either restores
 * that save (flagging a restart) or overwrites it. Every finished branch of AskLogin, Login and
 * Logout sets SecondaryAuthenticatorLoginPromptDone. Changes to IsGameSaved raise
 * GameSaveStatusChanged.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.Logging;
using Pegasus.Location;
using Brivatec.Sdk;
using Pegasus.Model.Discovery;
using Pegasus.UX.Popup;
using QuareTor.Sdk.UX.Popup;
using UnityEngine;

namespace Pegasus.SecondaryAuthenticator
{
    public class SecondaryAuthenticatorController
    {
        /// <summary>
        /// Starts with an empty handler, so Invoke needs no null check even with no subscribers.
        /// </summary>
        public event System.Action<bool> GameSaveStatusChanged  = (b) => {};

        private bool _isGameSaved;
        private ILog _log;

        private SecondaryAuthenticatorManager<PlayerDataInfoDiscovery> _manager;
        private PlayerInfoController _playerInfoController;
        
        public SecondaryAuthenticatorController(CommandPipeline pipeline, PlayerInfoController playerInfoController)
        {
            this._log = LogManager.GetLogger<SecondaryAuthenticatorController>();
            this._manager = new SecondaryAuthenticatorManager<PlayerDataInfoDiscovery>(pipeline);
            this._playerInfoController = playerInfoController;
        }

        public bool IsGameSaved
        {
            get { 
                return this._isGameSaved; 
            }
            private set
            {
                this._isGameSaved = value;
                // Raised on every assignment, even when the value is unchanged.
                this.GameSaveStatusChanged.Invoke(this._isGameSaved);
            }
        }

        public bool AutoLogin()
        {
            // True only when an earlier Login set the auto flag and no Logout has cleared it
            // since.
            if (this._manager.CanAutoLogin())
            {
                this.Login();
                return true;
            }
            return false;
        }

        public void AskLogin()
        {
            if (this._manager.CanAskLogin())
            {
                PopupManager.Instance.Open<GooglePlayPopup>(
                            PopupManager.OpenFlags.Additive,
                            popup => popup.Init(
                                () => {this.Login();}, 
                                () => {this.Logout();}
                                )
                        );
            } else 
            {
                // Prompting is not allowed (a sign-in is in progress, or the player declined
                // before), so the prompt is marked done without showing anything.
                GameManager.Instance.SecondaryAuthenticatorLoginPromptDone = true;
            }
        }

        public void Login()
        {
            this._log.Info(() => string.Format("Login {0}", this._manager.PlatformType));
            this._manager.Login(
                (service, previousInfo) => {
                    // The manager passes a null service when platform authentication fails.
                    if (service == null) {
                        this._log.Info(() => string.Format("Login failed"));
                        GameManager.Instance.SecondaryAuthenticatorLoginPromptDone = true;
                        return;
                    }
                    // A non-empty token from AccountEnable leads to the choice between the stored
                    // save and the current one. previousInfo is the stored player's info,
                    // currentInfo the local one.
                    if (service.RestoreToken != System.Guid.Empty) {
                        PopupManager.Instance.Open<SaveFoundPopup>(PopupManager.OpenFlags.SortOnTop | PopupManager.OpenFlags.Additive | PopupManager.OpenFlags.ForceKeepOpen, popup => 
                            {
                                    var currentInfo = this._playerInfoController.GetOwnDiscoveryInfo();
                                popup.Initialize(previousInfo, currentInfo, (restore) => {
                                        if (restore) {
                                            GameManager.Instance.GameWillRestart = true;
                                            PlayerPrefs.SetString("DebugTime", "0");
                                            PlayerPrefs.Save();
                                            // The restore path leaves IsGameSaved unchanged and
                                            // relies on GameWillRestart.
                                            this._manager.RestoreGame(service);
                                        } else {
                                            GameManager.Instance.GameWillRestart = false;
                                            this._manager.OverwriteGame(service);
                                            // Overwriting keeps the current progress under the
                                            // account, so the game now counts as saved.
                                            this.IsGameSaved = true;
                                        }
                                        GameManager.Instance.SecondaryAuthenticatorLoginPromptDone = true;
                                    });
                            });
                    } else {
                        // An empty token means there is no stored save to choose from, so the
                        // current game is treated as saved at once.
                        this.IsGameSaved = true;
                        GameManager.Instance.SecondaryAuthenticatorLoginPromptDone = true;
                    }
                }
            );
        }
        
        private void Logout()
        {
            this._log.Info(() => string.Format("Logout"));
            this._manager.Logout();
            this.IsGameSaved = false;
            GameManager.Instance.SecondaryAuthenticatorLoginPromptDone = true;
        }

        /// <summary>
        /// The manager ignores this call unless a sign-in has succeeded.
        /// </summary>
        public void ReportFTUERetirementCompleted()
        {
            this._manager.ReportProgressOnAchievement("YOUR_ACHIEVEMENT_ID");
        }
    }
}
