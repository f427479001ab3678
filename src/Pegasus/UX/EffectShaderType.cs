namespace Pegasus.UX
{
    /// <summary>
    /// The different types of shaders used in the character effects
    /// This is to make object pool instantiation cleaner
    /// </summary>
    public enum EffectShaderType
    {
        /// <summary>
        /// Normal is zero, so it is the default shader type.
        /// </summary>
        Normal, //Normal material shader
        Indicator, //Indicator shader
        Dissolve //Dissolve shader
    }
}
