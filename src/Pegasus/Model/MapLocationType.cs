/*
 * Map location kinds, numbered explicitly from None at 0 to GuildBattle at 6.
 */
namespace Pegasus.Model
{
    public enum MapLocationType
    {
        None = 0,
        Start = 1,
        Location = 2,
        DailyDungeon = 3,
        Gauntlet = 4,
        CityEvent = 5,
        GuildBattle = 6,
    }
}
