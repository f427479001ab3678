/*
 * Command that completes the current FTUE step when Id matches the head of the remaining list, and
 * records the step to analytics. When the step's PostRunner contains "ApplySkill", the command
 * also forces the combat AI onto a given target and skill index before marking the step done. The
 * combat model is optional and is only needed for such steps.
 */
using System;
using Brivatec.Sdk;
using Brivatec.Sdk.Persistence;
using Pegasus.Model.Combat;

namespace Pegasus.Model.FirstTimeUserExperience
{
    public class MarkFTUEStepCompleteCommand : ModelCommand
    {
        public ModelRef<FTUEModel> FTUEModel;
        public ModelRef<CombatModel> CombatModel;
        public string Id;

        /// <summary>
        /// Marker text searched for in a step's PostRunner to decide whether the combat AI is
        /// overridden.
        /// </summary>
        private const string s_applySkill = "ApplySkill";

        public MarkFTUEStepCompleteCommand() {}

        public MarkFTUEStepCompleteCommand(FTUEModel ftueModel, CombatModel combatModel, string id)
        {
            FTUEModel = new ModelRef<FTUEModel>(ftueModel);
            // The combat ref stays null when no combat model is given, and ParseRunnerData then
            // throws for an ApplySkill step.
            if( combatModel != null )
            {
                CombatModel = new ModelRef<CombatModel>( combatModel );
            }
            Id = id;
        }
        
        public override void Execute(ModelCommandContext context)
        {
            // Ids other than the current head are ignored, so a repeated or out-of-order
            // completion changes nothing.
            if (FTUEModel.Ref.RemainingFTUEList.Count > 0 && Id.Equals(FTUEModel.Ref.RemainingFTUEList[0].Id))
            {
                context.AnalyticsManager.Analytics.RecordField("FTUE", FTUEModel.Ref.RemainingFTUEList[0].Id);
                
                if (!String.IsNullOrEmpty(FTUEModel.Ref.RemainingFTUEList[0].PostRunner) && FTUEModel.Ref.RemainingFTUEList[0].PostRunner.Contains(s_applySkill))
                {
                    ParseRunnerData(FTUEModel.Ref.RemainingFTUEList[0].PostRunner);
                }
                
                // The step is marked done only after the AI override, so if parsing throws, the
                // step stays current.
                FTUEModel.Ref.MarkCurrentFTUEDone();
            }
        }

        private void ParseRunnerData(string data)
        {
            if(data.Contains(s_applySkill))
            {
                // Trigger a forced skill selection combat AI setting
                if (CombatModel != null && CombatModel.Ref != null)
                {
                    // Expects exactly three underscore-separated parts: "ApplySkill_1_2" sets
                    // target 1 and skill 2. Any other number of parts leaves the AI untouched, and
                    // a non-numeric part makes int.Parse throw.
                    var results = data.Split('_');
                    if (results.Length == 3)
                    {
                        CombatModel.Ref.CombatAI.OverriddenTargetIndex = int.Parse(results[1]);
                        CombatModel.Ref.CombatAI.OverriddenSkillIndex = int.Parse(results[2]);
                        CombatModel.Ref.CombatAI.SetShouldOverrideAI(true);
                    }
                }
                else
                {
                    throw new Exception("Trying to force AI to use a skill in combat using a post-runner when the Combat Model is null");
                }
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            // CombatModel can be null here when none was supplied to the constructor.
            return new ModelRef[] { FTUEModel, CombatModel };
        }
    }
}
