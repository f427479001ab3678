namespace Pegasus.Model.Character
{
    /// <summary>
    /// Values 0 to 5 name single slots, A then B for each stage. Values 6 to 8 name whole stages
    /// for when two of a type exist, so ChildhoodA and ChildhoodB both belong to Childhood (6).
    /// </summary>
    public enum MemorySlotType
    {
        /// <summary>
        /// The first childhood memory slot
        /// </summary>
        ChildhoodA = 0,

        /// <summary>
        /// The second childhood memory slot
        /// </summary>
        ChildhoodB = 1,

        /// <summary>
        /// The first Adolescent memory slot
        /// </summary>
        AdolescentA = 2,

        /// <summary>
        /// The second Adolescent memory slot
        /// </summary>
        AdolescentB = 3,

        /// <summary>
        /// The first recent memory slot
        /// </summary>
        RecentA = 4,

        /// <summary>
        /// The second recent memory slot
        /// </summary>
        RecentB = 5,

        /// <summary>
        /// Child hood memory slot type, used for when two if the same type exists
        /// </summary>
        Childhood = 6,

        /// <summary>
        /// Adolescent memory slot type, used for when two if the same type exists
        /// </summary>
        Adolescent = 7,

        /// <summary>
        /// Recent memory slot type, used for when two if the same type exists
        /// </summary>
        Recent = 8
    }
}
