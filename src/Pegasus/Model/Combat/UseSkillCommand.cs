/*
 * Performs the current player unit's chosen skill at a target index and then advances combat,
 * first recording analytics about the user, target and skill.
 */
using Pegasus.Model.Character;
using Pegasus.Utils;

namespace Pegasus.Model.Combat {
  /// <summary>
  /// Command to use the skill for CombatModel. Will internally Perform the Player skill and advance combat
  /// </summary>
  public class UseSkillCommand : CombatCommand {
    public int TargetIndex;
    public int SkillIndex;

    public UseSkillCommand() {

    }

    public UseSkillCommand(PegasusModel pegasus, int targetIndex, int skillIndex)
      : base(pegasus) {
      TargetIndex = targetIndex;
      SkillIndex = skillIndex;
    }

    protected override void ExecuteCombatCommand(Brivatec.Sdk.ModelCommandContext context) {
      var combat = Pegasus.Ref.Combat;
      
      // Analytics are recorded only when the current unit and skill index are in range; a target
      // index outside the unit list is recorded as ref id -1.
      if (combat.CurrentPlayerUnit >= 0 && combat.CurrentPlayerUnit < combat.Units.Count) {
        var unit = combat.Units[combat.CurrentPlayerUnit];
        if (unit != null && SkillIndex >= 0 && SkillIndex < unit.Skills.Count) {
          var target_refid = TargetIndex >= 0 && TargetIndex < combat.Units.Count ? combat.Units[TargetIndex].CharacterModelRefId : -1;
          context.AnalyticsManager.Analytics.RecordField("Combat_User_RefId", unit.CharacterModelRefId);
          context.AnalyticsManager.Analytics.RecordField("Combat_Target_RefId", target_refid);
          context.AnalyticsManager.Analytics.RecordField("Combat_Target_Skill", CharacterStats.SkillIdToString(unit.Skills[SkillIndex].Id, context.ContentManager));
        }
      }

      // This runs even when the range checks above fail, since they guard only the analytics; the
      // skill is performed before combat advances.
      combat.PerformPlayerSkill(TargetIndex, SkillIndex);
      combat.AdvanceCombat(context, Pegasus.Ref.Cashier);
    }
  }

}
