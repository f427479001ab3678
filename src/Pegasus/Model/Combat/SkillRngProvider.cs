namespace Pegasus.Model.Combat
{
    /// <summary>
    /// Callback that is responsible generating a new random number for the skill engine,
    /// </summary>
    public delegate int RandomGenerator();

}
