using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{
    /// <summary>
    /// One running soft subscription: one held-back reward entry per cycle of
    /// SubscriptionCycleInMinutes from StartTime. Each cycle's entry is handed to the player once
    /// that cycle has begun.
    /// </summary>
    [Serializable]
    public class SoftSubscription
    {
        public long Id;
        public long StartTime;
        public int SubscriptionCycleInMinutes;
        public List<long> RewardEntryIds = new List<long>();

        /// <summary>
        /// Gives the player every entry whose cycle has begun and was not given yet. Returns false
        /// once the time is past the last cycle, so the subscription can be dropped.
        /// </summary>
        public bool ClaimRewardFromThisCycle(CashierModel cashier, ModelCommandContext context)
        {
            long cycleMs = SubscriptionCycleInMinutes * 60L * 1000L;
            long cycle = cycleMs > 0 ? (context.Time - StartTime) / cycleMs : RewardEntryIds.Count;

            for (int i = 0; i < RewardEntryIds.Count && i <= cycle; i++)
            {
                RewardEntry entry = cashier.GetRewardEntryById(RewardEntryIds[i]);
                if (entry != null && !entry.AvailableToPlayer)
                {
                    cashier.GiveRewardEntryToPlayer(RewardEntryIds[i], context);
                }
            }

            return cycle < RewardEntryIds.Count;
        }
    }
}
