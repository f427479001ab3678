/*
 * Lets a player pay to keep a location challenge streak after the last mission was not solved. If
 * the last result is unsolved and the cashier can afford the configured price in the configured
 * currency, it pays and marks the result solved. If the player cannot pay, it throws before
 * anything changes. An already solved result costs nothing.
 */
using System;
using Brivatec.Sdk;

namespace Pegasus.Model.Missions
{
	public class ContinueLocationChallengeStreakCommand : ModelCommand
	{
		public ModelRef<SoloClueMissionSet> MissionSet;
		public ModelRef<CashierModel> Cashier;

		public ContinueLocationChallengeStreakCommand()
		{ }

		public ContinueLocationChallengeStreakCommand(
				SoloClueMissionSet missionSet,
				CashierModel cashier)
		{
			MissionSet = new ModelRef<SoloClueMissionSet>(missionSet);
			Cashier = new ModelRef<CashierModel>(cashier);
		}

		public override void Execute(ModelCommandContext context)
		{
			// Payment is only asked for when the last mission failed. In every other case the
			// command changes nothing.
			if (!MissionSet.Ref.LastMissionResultSolved)
			{
				Config config = context.ContentManager.GetContent<ConfigList>(
					"BinaryGed/ConfigList")[0];

				if (Cashier.Ref.CanAfford(
						config.LocationChallengeCurrencyType,
						config.LocationChallengeContinuePrice,
						context.Time))
				{
					Cashier.Ref.Pay(
						config.LocationChallengeCurrencyType,
						config.LocationChallengeContinuePrice,
						CurrencyTarget.LocationChallengeContinue,
						context.Time);
					MissionSet.Ref.LastMissionResultSolved = true;
				}
				else
				{
					// Affordability is checked before Pay, so this throw leaves the cashier and
					// the mission set unchanged.
					throw new Exception("Not egough currency");
				}
			}
		}

		public override ModelRef[] GetModelRefs()
		{
			return new ModelRef[] { MissionSet, Cashier };
		}
	}
}
