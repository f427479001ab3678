namespace QuareTor.Sdk.UX.Mvi
{
    /// <summary>
    /// Told by a watch entry when the watched value has changed.
    /// </summary>
    public interface IValueChangeHandler
    {
        void ChangeValue(object oldValue, object newValue);
    }
}
