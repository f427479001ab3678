/*
 * Keeps a player's list of timed reward subscriptions. AddSubscriptions reads the subscription
 * definition from content, pulls each reward box through the cashier, stores the resulting reward
 * entry ids on a new subscription and appends it. CheckSubscriptions asks each subscription to
 * claim its current cycle and removes those that return false. SubscriptionId is a counter shared
 * by all additions, and Init resets it.
 */
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model
{
	public class SoftSubscriptionsModel : Brivatec.Sdk.Model
	{
		public long SubscriptionId;
		public List<SoftSubscription> SoftSubscriptions = new List<SoftSubscription>();

		public SoftSubscriptionsModel()
		{
		}

		public void Init()
		{
			SubscriptionId = 0;
		}

		public void AddSubscriptions(string subscriptionId, CashierModel cashier, ModelCommandContext context)
		{
			SoftSubscriptionDefinition subscriptionDefinition =
				context.ContentManager.GetContent<SoftSubscriptionDefinition>("Ged/SoftSubscription");
			// Id takes the counter's current value and then increments it, so ids stay distinct
			// until Init sets the counter back to 0.
			SoftSubscription softSubscription = new SoftSubscription
			{
				Id = SubscriptionId++,
				StartTime = context.Time,
				SubscriptionCycleInMinutes = subscriptionDefinition.SoftSubscriptionCycleInMinutes
			};
			List<long> rewardEntryIds = new List<long>();
			// RewardBoxIds and RewardBoxPulls are read as parallel lists by index, so
			// RewardBoxPulls needs at least as many entries as RewardBoxIds.
			for (int i = 0; i < subscriptionDefinition.RewardBoxIds.Count; i++)
			{
				RewardEntry reward = cashier.PullGachabox(subscriptionDefinition.RewardBoxIds[i], context,
					CurrencySource.SoftSubscription, RewardSource.SoftSubscription,
					subscriptionDefinition.RewardBoxPulls[i], 0, false, 0);
				rewardEntryIds.Add(reward.Id);
			}

			softSubscription.RewardEntryIds = rewardEntryIds;

			SoftSubscriptions.Add(softSubscription);
		}

		public void CheckSubscriptions(CashierModel cashier, ModelCommandContext context)
		{
			// Walks backward so that RemoveAt(i) only shifts entries that have already been
			// visited.
			for (int i = SoftSubscriptions.Count - 1; i >= 0; i--)
			{
				bool subscription = SoftSubscriptions[i].ClaimRewardFromThisCycle(cashier, context);
				if (!subscription)
				{
					SoftSubscriptions.RemoveAt(i);
				}
			}
		}
	}

	public class SoftSubscriptionDefinition
	{
		public List<string> RewardBoxIds;
		public List<int> RewardBoxPulls;
		public int SoftSubscriptionCycleInMinutes;

		public SoftSubscriptionDefinition()
		{
		}
	}
}
