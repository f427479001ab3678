/*
 * Resets a solo clue mission set after an unsolved result. When the last result is not marked
 * solved, it marks it solved, clears the win streak, picks a difficulty level from the location
 * challenge's easy and moderate battle counts and generates the next mission. When the last result
 * is already solved, nothing changes.
 */
using Brivatec.Sdk;
using Brivatec.Sdk.Math;
using Pegasus.Utils;

namespace Pegasus.Model.Missions
{
    public class CancelLocationChallengeStreakCommand : Brivatec.Sdk.ModelCommand
    {
        public ModelRef<SoloClueMissionSet> MissionSet;
        public ModelRef<SoloClueModel> SoloClueModel;
        public ModelRef<CashierModel> Cashier;
        #region ModelCommand Methods

        public CancelLocationChallengeStreakCommand()
        {
        }

        public CancelLocationChallengeStreakCommand(SoloClueMissionSet missionSet, SoloClueModel soloClueModel, CashierModel cashier)
        {
            MissionSet = new ModelRef<SoloClueMissionSet>(missionSet);
            SoloClueModel = new ModelRef<SoloClueModel>(soloClueModel);
            Cashier = new ModelRef<CashierModel>(cashier);
        }

        public override void Execute(Brivatec.Sdk.ModelCommandContext context)
        {
            if (!MissionSet.Ref.LastMissionResultSolved)
            {
                SoloClueMissionSet NewMissionSet = MissionSet.Ref;
                NewMissionSet.LastMissionResultSolved = true;
                NewMissionSet.WinStreak = 0;
                // Finds the challenge whose Id equals the mission set's Id in the content list.
                LocationChallenges challenge = context.ContentManager.GetContent<LocationChallengesList>("BinaryGed/LocationChallengesList").Find(item => item.Id == MissionSet.Ref.Id);
                // Because WinStreak was just set to 0, the level is 2 when EasyBattles is 0. It is
                // 3 when EasyBattles and ModerateBattles are both 0. For example, 3 easy battles
                // keep level 1.
                int level = 1;
                if (NewMissionSet.WinStreak >= challenge.EasyBattles)
                {
                    level = 2;
                }
                if (NewMissionSet.WinStreak >= challenge.EasyBattles + challenge.ModerateBattles)
                {
                    level = 3;
                }
                // The generated mission becomes the set's next mission; the cashier is passed
                // along to GenerateMission.
                var nm = SoloClueModel.Ref.GenerateMission(context, NewMissionSet.MapLocationId, level, NewMissionSet, Cashier.Ref);
                NewMissionSet.NextMission = nm;
            }
        }

        public override Brivatec.Sdk.ModelRef[] GetModelRefs()
        {
            return new Brivatec.Sdk.ModelRef[]
            {
                MissionSet,
                SoloClueModel,
                Cashier
            };
        }
        #endregion
    }
}
