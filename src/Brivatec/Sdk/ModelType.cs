namespace Brivatec.Sdk
{
    /// <summary>
    /// Which kind of model a load description carries: the primary model or a dynamic one saved
    /// under its RefId.
    /// </summary>
    public enum ModelType
    {
        Primary = 0,
        Private = 1
    }
}
