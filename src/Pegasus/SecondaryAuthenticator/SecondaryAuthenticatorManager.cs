/*
 * Wraps Unity's Social API, with Google Play Games activated in the constructor. It tracks sign-in
 * state and keeps per-platform AutoLogin and DeclinedLogin flags in PlayerPrefs. Login sets the
 * auto flag and clears the declined flag before authenticating. On success it registers the
 * platform user id through CommandPipeline.AccountEnable and passes the returned restore token and
 * stored player info to the callback; on failure it passes nulls. Logout reverses both flags.
 * Achievement reports are sent only after a successful sign-in, and failure logging is capped by a
 * counter that resets on success.
 */
using System;
using GooglePlayGames;
using Brivatec.Sdk;
using QuareTor.Sdk.Logging;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Pegasus.SecondaryAuthenticator
{
    /// <summary>
    /// T is the stored player info type that AccountEnable hands back with the restore token.
    /// </summary>
    public class SecondaryAuthenticatorManager<T> where T : class
    {
        private CommandPipeline _pipeline;
        /// <summary>
        /// True from the Login call until its callback arrives; while true, CanAskLogin returns
        /// false.
        /// </summary>
        private bool _authenticating = false;
        private bool _authenticated = false;
        private ILog _log;

        public AccountType PlatformType { get; private set; }
        private const string _autoLogin = "AutoLogin";
        private const string _declinedLogin = "DeclinedLogin";

        public SecondaryAuthenticatorManager(CommandPipeline pipeline)
        {
            this._log = LogManager.GetLogger("SecondaryAuthenticatorManager");
            this._pipeline = pipeline;
            this.PlatformType = AccountType.GooglePlay;
            PlayGamesPlatform.DebugLogEnabled = true;
            PlayGamesPlatform.Activate();
        }

        public bool CanAutoLogin()
        {
            return GetFlag(this.PlatformType, _autoLogin);
        }

        public bool CanAskLogin()
        {
            return !this._authenticating && !GetFlag(this.PlatformType, _declinedLogin);
        }

        public void Login(Action<SecondaryAuthenticatorService,T> onLogin)
        {
            this._authenticating = true;
            // The flags are written before the result is known, so a failed attempt still leaves
            // AutoLogin set and the next AutoLogin tries again.
            SetFlag(this.PlatformType, _autoLogin, true);
            SetFlag(this.PlatformType, _declinedLogin, false);
            UnityEngine.Social.localUser.Authenticate(
                (success, error) => {
                    this._log.Info(() => $"Login {this.PlatformType} {(success ? "Success" : error)}");
                    if (success) {
                        this._authenticating = false;
                        this._authenticated = true;
                        var service = new SecondaryAuthenticatorService{
                            Type = PlatformType,
                            Platform = UnityEngine.Social.Active,
                        };
                        // The callback runs only once AccountEnable answers, so the restore token
                        // is filled in before onLogin sees the service.
                        this._pipeline.AccountEnable<T>(service.Type, service.Platform.localUser.id, (restoreToken, playerInfo) => {
                            this._log.Info(() => $"EnableAccount {this.PlatformType} {restoreToken}");
                            service.RestoreToken = restoreToken;
                            onLogin.Invoke(service, playerInfo);
                        });
                    } else {
                        this._authenticating = false;
                        onLogin.Invoke(null, null);
                    }
                }
            );
        }

        public void Logout()
        {
            // Logout only changes local state and flags; it makes no call to the Social platform.
            // With DeclinedLogin set, CanAskLogin stays false until a later Login clears it.
            this._authenticated = false;
            SetFlag(this.PlatformType, _autoLogin, false);
            SetFlag(this.PlatformType, _declinedLogin, true);
        }
        
        public void RestoreGame(SecondaryAuthenticatorService service)
        {
            this._pipeline.AccountRestore(service.RestoreToken);
        }

        public void OverwriteGame(SecondaryAuthenticatorService service)
        {
            this._pipeline.AccountOverwrite(service.RestoreToken);
        }

        /// <summary>
        /// Shared by both ReportProgressOnAchievement overloads.
        /// </summary>
        private int errorCount = 0;
        private const int maxErrorCount = 5;

        public void ReportProgressOnAchievement(string achievementId)
        {
            if (!_authenticated)
                return;

            UnityEngine.Social.ReportProgress(achievementId, 100.0f, (success) => {
                if (!success) 
                {
                    // Using <= logs the failures counted 0 through 5, which is six messages,
                    // before further failures go silent; any success resets the count.
                    if (errorCount <= maxErrorCount)
                    {
                        _log.Error(() => $"Error reporting progress to platform achievement {achievementId}");
                        errorCount++;
                    }
                    return;
                }
                errorCount = 0;
            });
        }

        public void ReportProgressOnAchievement(string questId, double progress)
        {
            if (!_authenticated)
                return;

            var achievementId = GetPlatformAchievement(questId);

            if (achievementId == null) {
                return;
            }
            
            UnityEngine.Social.ReportProgress(achievementId, progress, (success) => {
                if (!success) 
                {
                    if (errorCount <= maxErrorCount)
                    {
                        _log.Error(() => $"Error reporting progress to platform achievement {achievementId}");
                        errorCount++;
                    }
                    return;
                }
                errorCount = 0;
            });
        }

        private string GetPlatformAchievement(string questId)
        {
            return "InvalidString";
        }

        private bool GetFlag(AccountType type, string id)
        {
            // Flags are stored as 1 or 0; a missing key reads as 0, so false.
            return PlayerPrefs.GetInt(GetKey(type, id), 0) == 1;
        }

        private void SetFlag(AccountType type, string id, bool flag)
        {
            // Writes and saves only when the value changes, avoiding needless PlayerPrefs saves.
            if (GetFlag(type, id) != flag) {
                PlayerPrefs.SetInt(GetKey(type, id), flag ? 1 : 0);
                PlayerPrefs.Save();
            }
        }

        private string GetKey(AccountType type, string id)
        {
            // Example: an account type that formats as GooglePlay with id AutoLogin gives
            // "SecondaryAuthenticatorManager.GooglePlay.AutoLogin", so each platform has its own
            // flags.
            return string.Format("SecondaryAuthenticatorManager.{0}.{1}", type, id);
        }
    }
}
