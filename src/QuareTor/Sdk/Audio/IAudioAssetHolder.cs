namespace QuareTor.Sdk.Audio
{
    /// <summary>
    /// An audio settings asset that can fill itself with its starting content.
    /// </summary>
    public interface IAudioAssetHolder
    {
        void Init();
    }
}
