/// <summary>
/// Static class holding a string constant for an achievement id.
/// </summary>
public static class GPGSIds
{
    public const string achievement_is_this_to_be_an_empathy_test =
        "ACHIEVEMENT_ID_PLACEHOLDER";
}
