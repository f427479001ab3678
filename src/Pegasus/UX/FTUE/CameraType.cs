namespace Pegasus.UX.FTUE
{
    /// <summary>
    /// The types of cameras exist in the FTUE hierarchy
    /// </summary>
    public enum CameraType
    {
        /// <summary>
        /// The main ui camera
        /// </summary>
        UI,

        /// <summary>
        /// The overlay camera none of the transitional popups exist on this camera
        /// </summary>
        UI_Overlay,

        /// <summary>
        /// The character camera
        /// </summary>
        Character
    }
}
