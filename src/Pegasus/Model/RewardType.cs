/*
 * A delegate announcing an added reward entry, and an enum of reward origins. The names overlap
 * CurrencySource but the numbers differ; for example, Gacha is 1 here and 6 there.
 */
using UnityEngine;

namespace Pegasus.Model
{
    public delegate void RewardAdded(RewardEntry rewardEntry);

    public enum RewardSource
    {
        None = 0,
        Gacha = 1,
        SoloMission = 2,
        TimedMission = 3,
        CampaignMission = 4,
        DailyDungeon = 5,
        Evidence = 6,
        ShopPurchase = 7,
        Iap = 8,
        SoftSubscription = 9,
        LevelUp = 10,
        ScrappingCharacter = 11,
        FTUE = 12,
        UnderfireMission = 13,
    }
}
