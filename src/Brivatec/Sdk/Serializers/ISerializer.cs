namespace Brivatec.Sdk.Serializers
{
    /// <summary>
    /// Turns models, commands and content into bytes and back. The WithType pair also records the
    /// concrete type, so data can be read back without knowing it in advance.
    /// </summary>
    public interface ISerializer
    {
        byte[] Serialize(object value);

        T Deserialize<T>(byte[] data);

        byte[] SerializeWithType(object value);

        T DeserializeWithType<T>(byte[] data);
    }
}
