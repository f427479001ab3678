using System;
using System.Collections.Generic;
using Brivatec.Sdk;

namespace Pegasus.Model.FirstTimeUserExperience
{
    /// <summary>
    /// Tutorial step state: steps still to do in content order, and ids of finished steps.
    /// </summary>
    public class FTUEModel : Brivatec.Sdk.Model
    {
        public FTUEList RemainingFTUEList;
        public List<string> CompletedFTUESteps;

        private FTUEList FTUEList;

        /// <summary>
        /// Keeps any persisted progress and appends only content steps not yet seen.
        /// </summary>
        public void Init(ModelCommandContext context)
        {
            if (CompletedFTUESteps == null)
            {
                // This will be the first time after account creation and the model being saved
                CompletedFTUESteps = new List<string>();
            }

            if (RemainingFTUEList == null)
            {
                // This will be the first time after account creation and the model being saved
                RemainingFTUEList = new FTUEList();
            }

            GenerateFTUEList(context);
        }

        public void GenerateFTUEList(ModelCommandContext context)
        {
            FTUEList = context.ContentManager.GetContent<FTUEList>("BinaryGed/FTUEList");
            GenerateRemainingFTUEList();
        }

        public FTUE GetNextFTUEStep()
        {
            if (RemainingFTUEList.Count > 0)
            {
                return RemainingFTUEList[0];
            }

            return null;
        }

        /// <summary>
        /// Throws when no steps remain.
        /// </summary>
        public void MarkCurrentFTUEDone()
        {
            CompletedFTUESteps.Add(RemainingFTUEList[0].Id);
            RemainingFTUEList.RemoveAt(0);
        }

        public bool ShouldShowRetirementScene()
        {
            if (RemainingFTUEList != null && 
                    RemainingFTUEList.Count > 0 && 
                    RemainingFTUEList[0] != null &&
                    RemainingFTUEList[0].Id.Equals("FTUE_Step_RetirementScene"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rolls finished steps back into the remaining list up to and including the nearest
        /// earlier checkpoint, so a resumed session restarts from there.
        /// </summary>
        public void SyncRemainingStepsToCheckpoint(ModelCommandContext context)
        {
            if (RemainingFTUEList.Count <= 0)
            {
                return;
            }

            if (RemainingFTUEList[0].IsCheckpoint)
            {
                // next entry in FTUE list is a checkpoint, do not rollback any completed step
                return;
            }

            // if a step that should not be reverted has to be completed again (for whatever reason)
            // complete the FTUE steps until a valid step that should not be reverted is reached
            if (RemainingFTUEList[0].ShouldPreventRollback)
            {
                AutoCompleteFTUESteps();

                return;
            }

            var completedStepsToBeReverted = new List<FTUE>();

            // Collected in content order so the reverse below walks back from the latest finished
            // step.
            foreach (var ftue in FTUEList)
            {
                if (CompletedFTUESteps.Contains(ftue.Id))
                {
                    completedStepsToBeReverted.Add(ftue);
                }
            }

            // we traverse through the steps that need to be reverted in reverse order
            // so we need to reverse the list
            completedStepsToBeReverted.Reverse();

            // insert these tutorials in the list until a checkpoint is reached
            var stepsToMoveToRemainingList = new List<FTUE>();
            // The checkpoint itself is included, then the walk stops; with no checkpoint every
            // finished step is reverted.
            foreach (var ftue in completedStepsToBeReverted)
            {
                stepsToMoveToRemainingList.Add(ftue);

                if (ftue.IsCheckpoint)
                {
                    break;
                }
            }

            // move the steps from the completed list to the remaining list
            foreach (var ftue in stepsToMoveToRemainingList)
            {
                // Inserting at the front in latest-first order leaves the list in content order
                // again.
                RemainingFTUEList.Insert(0, ftue);
    
                if (CompletedFTUESteps.Contains(ftue.Id))
                {
                    CompletedFTUESteps.Remove(ftue.Id);
                }
            }
        }

        /// <summary>
        /// Scene to targets enabled by finished steps, without duplicate targets.
        /// </summary>
        public Dictionary<string, List<string>> GetEnabledWidgets()
        {
            var widgets = new Dictionary<string, List<string>>();

            foreach (var ftue in FTUEList)
            {
                if (CompletedFTUESteps.Contains(ftue.Id) && ftue.FTUEControl.Equals("FTUEControl_Enable"))
                {
                    if (!widgets.ContainsKey(ftue.SceneName))
                    {
                        widgets.Add(ftue.SceneName, new List<string>());
                    }
                    if (!widgets[ftue.SceneName].Contains(ftue.Target))
                    {
                        widgets[ftue.SceneName].Add(ftue.Target);
                    }
                }
            }

            return widgets;
        }

        public Dictionary<string, List<string>> GetVisibleWidgets()
        {
            var widgets = new Dictionary<string, List<string>>();

            foreach (var ftue in FTUEList)
            {
                if (CompletedFTUESteps.Contains(ftue.Id) && ftue.FTUEControl.Equals("FTUEControl_MakeVisible"))
                {
                    if (!widgets.ContainsKey(ftue.SceneName))
                    {
                        widgets.Add(ftue.SceneName, new List<string>());
                    }
                    if (!widgets[ftue.SceneName].Contains(ftue.Target))
                    {
                        widgets[ftue.SceneName].Add(ftue.Target);
                    }
                }
            }

            return widgets;
        }

        /// <summary>
        /// Appends in content order, skipping finished steps and ids already present, so repeated
        /// calls add nothing twice.
        /// </summary>
        private void GenerateRemainingFTUEList()
        {
            foreach(FTUE ftue in FTUEList)
            {
                if (CompletedFTUESteps.Contains(ftue.Id))
                {
                    continue;
                }
                var mark = false;
                foreach (var remainingFTUE in RemainingFTUEList)
                {
                    if (String.Equals(ftue.Id, remainingFTUE.Id))
                    {
                        mark = true;
                    }
                }
                if (!mark)
                {
                    RemainingFTUEList.Add(ftue);
                }
            }
        }

        /// <summary>
        /// Always completes the first step, then keeps going while the next one also blocks
        /// rollback.
        /// </summary>
        private void AutoCompleteFTUESteps()
        {
            // keep marking FTUE steps as done until a valid step is reached
            do
            {
                CompletedFTUESteps.Add(RemainingFTUEList[0].Id);
                RemainingFTUEList.RemoveAt(0);
            }  while (RemainingFTUEList != null && RemainingFTUEList.Count != 0 && RemainingFTUEList[0].ShouldPreventRollback);
        }
    }
}
