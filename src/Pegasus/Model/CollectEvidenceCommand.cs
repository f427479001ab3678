/*
 * Collects one placed piece of evidence. Execute finds the entry in the evidence model whose RefId
 * matches the given evidence item, charges one unit of Evidence currency, gives the player that
 * entry's reward entry, and removes the entry. If no entry matches, nothing is charged, given or
 * removed.
 */
using Brivatec.Sdk;
using Pegasus.Model.Character;
using UnityEngine;

namespace Pegasus.Model
{
    public class CollectEvidenceCommand : ModelCommand
    {
        public ModelRef<EvidenceModel> EvidenceModelRef;
        public ModelRef<CashierModel> CashierModelRef;
        public ModelRef<LocationModel> LocationModelRef;
        public ModelRef<EvidenceItemModel> EvidenceItemModelRef;

        private RewardEntry _reward;

        public CollectEvidenceCommand()
        {
        }

        public CollectEvidenceCommand(EvidenceModel evidenceModel, EvidenceItemModel evidence, CashierModel cashier,
            LocationModel locationModel)
        {
            EvidenceModelRef = new ModelRef<EvidenceModel>(evidenceModel);
            CashierModelRef = new ModelRef<CashierModel>(cashier);
            LocationModelRef = new ModelRef<LocationModel>(locationModel);
            EvidenceItemModelRef = new ModelRef<EvidenceItemModel>(evidence);
        }
        public override void Execute(ModelCommandContext context)
        {
            int count = EvidenceModelRef.Ref.Evidences.Count;
            // Count is read once before the loop; the loop breaks right after removing an entry,
            // so the shortened list is never indexed with the old count.
            for (int counter = 0; counter < count; counter++)
            {
                if (EvidenceModelRef.Ref.Evidences[counter].RefId == EvidenceItemModelRef.Ref.RefId)
                {
                    CashierModelRef.Ref.Pay(CurrencyType.Evidence, 1, CurrencyTarget.None, context.Time);
                    CashierModelRef.Ref.GiveRewardEntryToPlayer(EvidenceModelRef.Ref.Evidences[counter].RewardEntryId, context);
                    EvidenceModelRef.Ref.Evidences.Remove(EvidenceModelRef.Ref.Evidences[counter]);
                    break;
                }
            }
        }

        public override ModelRef[] GetModelRefs()
        {
            return new ModelRef[] {EvidenceModelRef, CashierModelRef, LocationModelRef, EvidenceItemModelRef};
        }
    }
}
