using System;
using System.Collections.Generic;
using Brivatec.Sdk.Analytics;

namespace Pegasus.Model
{
    /// <summary>
    /// A batch of reward items kept by the cashier. It is held back until AvailableToPlayer is
    /// set, and consumed once ConsumeRewardCommand has handed out every item.
    /// </summary>
    [Serializable]
    public class RewardEntry : IAnalyzable
    {
        public long Id;
        public List<RewardItem> RewardItems = new List<RewardItem>();
        public RewardSource RewardSource;
        public long RewardCreationTime;
        public long RewardGivenTime;
        public long RewardConsumeTime;
        public bool AvailableToPlayer;
        public bool IsShownToPlayer;

        /// <summary>
        /// Derived, not stored: ConsumeRewardCommand sets RewardConsumeTime only after every item
        /// was handed out.
        /// </summary>
        public bool IsConsumed
        {
            get { return RewardConsumeTime > 0; }
        }

        public IEmitsRecords GetAnalyticsView()
        {
            return new RewardEntryModelAnalytics(this);
        }
    }
}
