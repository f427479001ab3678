/*
 * Enumerates where currency comes from, what it is spent on and which currency is involved, plus a
 * delegate that carries an amount and a currency type. Each enum starts at None = 0, so an unset
 * field reads as None.
 */
namespace Pegasus.Model
{
    public delegate void CurrencyChanged(int amount, CurrencyType currencyType);

    public enum CurrencySource
    {
        None = 0,
        RealMoney = 1,
        HardCurrencyConversion = 2,
        TimeAccumulated = 3,
        GameStart = 4,
        Debug = 5,
        Gacha = 6,
        SoloMission = 7,
        TimedMission = 8,
        LevelUp = 9,
        CampaignMission = 10,
        DailyDungeon = 11,
        Evidence = 12,
        ShopPurchase = 13,
        Iap = 14,
        SoftSubscription = 15,
        ScrappingCharacter = 16,
        FTUE = 17,
        UnderfireMission = 18,
    }

    /// <summary>
    /// ShopPurchase is 9 here but 13 in CurrencySource, so the two enums cannot be converted into
    /// each other by number.
    /// </summary>
    public enum CurrencyTarget
    {
        None = 0,
        Gatcha = 1,
        HardCurrencyConversion = 2,
        CharacterUpgrade = 3,
        TimedMissionSpeedUp = 4,
        SoloMissionStart = 5,
        CampaignMissionStart = 6,
        MemoryUpgrade = 7,
        DailyDungeonStart = 8,
        ShopPurchase = 9,
        SoftSubscription = 10,
        GuildCreation = 11,
        LocationChallengeContinue = 12,
        MemoryRemoval = 13,
    }

    /// <summary>
    /// The values are explicit, so inserting a member elsewhere leaves Dust at 10.
    /// </summary>
    public enum CurrencyType
    {
        None = 0,
        Cash = 1,
        Diamonds = 2,
        GachaTokenA = 3,
        GachaTokenB = 4,
        GachaTokenC = 5,
        GachaTokenD = 6,
        Gas = 7,
        Evidence = 8,
        Iap = 9,
        Dust = 10,
    }
}
