using System;

namespace Brivatec.Sdk
{
    /// <summary>
    /// What a game entry point is told when a session is created for it.
    /// </summary>
    public sealed class CreateSessionContext
    {
        public CreateSessionContext(Guid sessionId, string gameVersion, ILoggingService loggingService)
        {
            SessionId = sessionId;
            GameVersion = gameVersion;
            LoggingService = loggingService;
        }

        public Guid SessionId { get; private set; }

        public string GameVersion { get; private set; }

        /// <summary>
        /// May be null; the client passes none.
        /// </summary>
        public ILoggingService LoggingService { get; private set; }
    }
}
