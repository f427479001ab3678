/*
 * Delegates evidence placement to the referenced EvidenceModel and passes it the command context,
 * the cashier and the case container model. GetModelRefs lists the same three models the command
 * resolves.
 */
using Brivatec.Sdk;
using Pegasus.Model.Missions;

namespace Pegasus.Model {
    public class CheckEvidencePlacementsCommand : ModelCommand {
        /// <summary>
        /// Reference to evidence inventory model.
        /// </summary>
        public ModelRef<EvidenceModel> EvidenceModel;
        
        /// <summary>
        /// Reference to Cashier model.
        /// </summary>
        public ModelRef<CashierModel> CashierModel;
        
        /// <summary>
        /// Reference to CaseContainer Model.
        /// </summary>
        public ModelRef<CaseContainerModel> CaseContainerModel;

        public CheckEvidencePlacementsCommand() {
        }

        public CheckEvidencePlacementsCommand(EvidenceModel evidenceModel, CashierModel cashier, CaseContainerModel caseContainerModel) {
            this.EvidenceModel = new ModelRef<EvidenceModel>(evidenceModel);
            this.CashierModel = new ModelRef<CashierModel>(cashier);
            CaseContainerModel = new ModelRef<CaseContainerModel>(caseContainerModel);
        }
        
        /// <summary>
        /// All placement logic lives in EvidenceModel.PlaceEvidences; this command only resolves
        /// its three references and forwards them.
        /// </summary>
        public override void Execute(ModelCommandContext context) {
            EvidenceModel.Ref.PlaceEvidences(context, CashierModel.Ref, CaseContainerModel.Ref);
        }

        public override ModelRef[] GetModelRefs() {
            return new ModelRef[] {EvidenceModel, CashierModel, CaseContainerModel};
        }
    }
}
