using Brivatec.Sdk.Communication;

namespace Brivatec.Sdk
{
    /// <summary>
    /// Plain data holder with public fields and no validation.
    /// </summary>
    public sealed class ServerStatus
    {
        public ServerStatusSeverity Severity;
        public ServerStatusKind Type;
        public long RelativeTime;
        public string Message;
    }
}
