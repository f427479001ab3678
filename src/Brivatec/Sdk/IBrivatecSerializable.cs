namespace Brivatec.Sdk
{
    /// <summary>
    /// Marks content types, such as the GED sheet lists, that are read with their type name by the
    /// SDK serializer.
    /// </summary>
    public interface IBrivatecSerializable
    {
    }
}
