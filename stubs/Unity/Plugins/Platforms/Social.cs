// Stand-in for Unity's social platform API (UnityEngine.Social and UnityEngine.SocialPlatforms):
// one local test account that signs in successfully. Answers come on the next frame.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool, string> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
    }

    /// <summary>The local test account: id "local-player", signed in once Authenticate answers.</summary>
    public sealed class LocalTestUser : ILocalUser
    {
        public static readonly LocalTestUser Instance = new LocalTestUser();

        private LocalTestUser()
        {
        }

        public string id
        {
            get { return "local-player"; }
        }

        public bool authenticated { get; private set; }

        /// <summary>Signs in; the callback gets success and no error on the next frame.</summary>
        public void Authenticate(Action<bool, string> callback)
        {
            Engine.Post(() =>
            {
                authenticated = true;
                callback?.Invoke(true, null);
            });
        }
    }

    /// <summary>Social platform of the local test account; progress reports succeed once signed in.</summary>
    public class LocalSocialPlatform : ISocialPlatform
    {
        public ILocalUser localUser
        {
            get { return LocalTestUser.Instance; }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Engine.Post(() => callback?.Invoke(LocalTestUser.Instance.authenticated));
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.SocialPlatforms;

    /// <summary>The active social platform; the local test platform until another is activated.</summary>
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new LocalSocialPlatform();

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }
    }
}
