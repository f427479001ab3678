namespace Brivatec.Sdk
{
    /// <summary>
    /// The kind of outgoing message a CommandWrapper holds.
    /// </summary>
    public enum BrivatecMessageType
    {
        Command = 0
    }
}
