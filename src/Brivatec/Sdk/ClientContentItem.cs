namespace Brivatec.Sdk
{
    /// <summary>
    /// One part of a content reply: inline Content, or a Url to download it from. Checksum
    /// identifies the part in the content cache.
    /// </summary>
    public sealed class ClientContentItem
    {
        public byte[] Checksum;
        public string Url;
        public byte[] Content;
    }
}
