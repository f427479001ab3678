namespace Brivatec.Sdk.Communication
{
    /// <summary>
    /// First byte of a ResumeSession reply. Any status but OK is followed by an error text.
    /// </summary>
    public enum ResumeSessionStatus : byte
    {
        OK = 0,
        SessionNotFound = 1
    }
}
