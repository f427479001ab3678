namespace QuareTor.Sdk.Utils
{
    /// <summary>
    /// PlayerPrefs keys of the player's settings: music and sound effects on (1) or off (0), and
    /// the character ids of the last team.
    /// </summary>
    public static class NGPlayerPrefs
    {
        public const string S_MusicKey = "Music";
        public const string S_EffectsKey = "Effects";
        public const string S_TeamMember1 = "TeamMember1";
        public const string S_TeamMember2 = "TeamMember2";
        public const string S_TeamMember3 = "TeamMember3";
        public const string S_TeamMember4 = "TeamMember4";
    }
}
