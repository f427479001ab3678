/*
 * Item categories with explicit numbers, from None at 0 through SoftSubscription at 8.
 */
namespace Pegasus.Model
{
    public enum ItemType
    {
        None = 0,
        Character = 1,
        XpItem = 2,
        Currency = 3,
        Memory = 4,
        EvolutionMaterial = 5,
        Intel = 6,
        PlayerXp = 7,
        SoftSubscription = 8
    }
}
