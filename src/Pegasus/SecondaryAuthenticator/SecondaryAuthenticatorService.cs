/*
 * Carries one sign-in's result: the account type, the active social platform, and the restore
 * token returned by AccountEnable.
 */
using Brivatec.Sdk;
using UnityEngine.SocialPlatforms;

namespace Pegasus.SecondaryAuthenticator
{
    public class SecondaryAuthenticatorService
    {
        public AccountType Type;
        public ISocialPlatform Platform;
        public System.Guid RestoreToken;
    }
}
