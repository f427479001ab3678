/*
 * Upgrades saved first-time-user-experience progress from the listed earlier versions to 0.11.0. A
 * player counts as having finished the old flow when their completed steps contain the marker
 * step. For those players the completed list is replaced by the fixed list of step names, so every
 * listed step reads as done afterwards. Players whose list is null or lacks the marker keep their
 * data unchanged and still meet the steps missing from their list. The model is then serialized
 * and packed with its type.
 */
using System;
using System.Collections.Generic;
using Brivatec.Sdk;
using Brivatec.Sdk.ModelMigration;
using Brivatec.Sdk.Serializers;
using Pegasus.Model.FirstTimeUserExperience;

public class FTUEModel_0_0_0_to_0_11_0 : IModelMigration<FTUEModel>, IModelMigration
{
	/// <summary>
	/// Marker step whose presence decides whether the player has finished the flow. It is also the
	/// last entry of the list below, so it stays completed after the replacement.
	/// </summary>
	readonly string c_lastCompleted = "FTUE_Step_StoryWin_Outro";
	/// <summary>
	/// Step names written as completed. The list built from this array keeps this order.
	/// </summary>
	readonly string[] c_newStepsToAdd = new string[]
	{
		"FTUE_Step_RetirementScene",
		"FTUE_Step_LocationIntro_Narrative",
		"FTUE_Step_Gacha_Show",
		"FTUE_Step_Gacha_TapGachaButton",
		"FTUE_Step_Gacha_PullStarterTeam1",
		"FTUE_Step_Gacha_PullStarterTeam2",
		"FTUE_Step_Gacha_Ending",
		"FTUE_Step_Missions_TapHighlightedCharacter",
		"FTUE_Step_Missions_TapAcceptButton",
		"FTUE_Step_TeamSelection_TapStartButton",
		"FTUE_Step_FirstBattle_NarrativeIntro",
		"FTUE_Step_FirstBattle_HighlightCharacterSpeedAndClickToDismiss",
		"FTUE_Step_FirstBattle_IntroduceSkillHUDAndClickToDismiss",
		"FTUE_Step_FirstBattle_PressAndHoldSkillIcon",
		"FTUE_Step_FirstBattle_TapSkillButton",
		"FTUE_Step_FirstBattle_IntroduceEnergyAndClickToDismiss",
		"FTUE_Step_FirstBattle_OffTheHook",
		"FTUE_Step_FirstBattle_EndNarrative",
		"FTUE_Step_FirstBattle_MissionEndPopup",
		"FTUE_Step_CaseProgression_IntroductionAndClickToDismiss",
		"FTUE_Step_CaseProgression_EnableCaseButton",
		"FTUE_Step_CaseProgression_TapCaseButton",
		"FTUE_Step_CaseProgression_IntroduceCaseProgression",
		"FTUE_Step_CaseProgression_TapShowMe",
		"FTUE_Step_CaseProgression_HighlightIntel",
		"FTUE_Step_CaseProgression_TapAcceptButton",
		"FTUE_Step_CaseProgression_TapStartButton",
		"FTUE_Step_SecondBattle_NarrativeIntro",
		"FTUE_Step_SecondBattle_TargetingSelection",
		"FTUE_Step_SecondBattle_TauntIntroduction",
		"FTUE_Step_SecondBattle_TauntExplanation",
		"FTUE_Step_SecondBattle_IntroduceStatusEffects",
		"FTUE_Step_SecondBattle_IntroduceDispelNarrative",
		"FTUE_Step_SecondBattle_TapSkillButton",
		"FTUE_Step_SecondBattle_OffTheHook",
		"FTUE_Step_StoryLoss_Accept",
		"FTUE_Step_StoryLoss_AcceptTeam",
		"FTUE_Step_StoryLoss_Intro",
		"FTUE_Step_StoryLoss_NarrativeMid",
		"FTUE_Step_StoryLoss_DefeatScreen",
		"FTUE_Step_Upgrading_RosterIntro",
		"FTUE_Step_Upgrading_RosterReveal",
		"FTUE_Step_Upgrading_TapRoster",
		"FTUE_Step_Upgrading_TapUpgradeTab",
		"FTUE_Step_Upgrading_ChooseXPItem",
		"FTUE_Step_Upgrading_UseXPItem",
		"FTUE_Step_Upgrading_CloseScreen",
		"FTUE_Step_StoryWin_Narrative",
		"FTUE_Step_StoryWin_TapCaseButton",
		"FTUE_Step_StoryWin_TapAccept",
		"FTUE_Step_StoryWin_TapStart",
		"FTUE_Step_StoryWin_Intro",
		"FTUE_Step_StoryWin_Outro"
	};

	public Version[] MigratesFrom
	{
		get
		{
			return new Version[] { new Version(0, 0, 0), new Version(0, 6, 0), new Version(0, 7, 0), new Version(0, 8, 0), new Version(0, 9, 0) };
		}
	}

	public Version MigratesTo
	{
		get
		{
			return new Version(0, 11, 0);
		}
	}

	public byte[] Migrate(byte[] data, IModelMigrationContext context)
	{
		JsonSerializer serializer = (JsonSerializer)context.Serializer;
		FTUEModel FTUEProgression = serializer.Deserialize<FTUEModel>(serializer.ExtractPayload(data));

		// The null test comes first, so Contains is never called on a missing list.
		if (FTUEProgression.CompletedFTUESteps != null && FTUEProgression.CompletedFTUESteps.Contains(c_lastCompleted))
		{
			// Learned it is not really sensible to append new FTUE steps to the completed steps after the step
			// has been added, since we are not able to tell if the player actually has completed the steps.

			FTUEProgression.CompletedFTUESteps = new List<string>(c_newStepsToAdd);
		}

		context.LoggingService.Info(() => "FTUEModel migration 0.0.0 -> 0.11.0, adding new ftue steps to completed for players that have completed the ftue already");

		return serializer.Pack(typeof(FTUEModel), serializer.Serialize(FTUEProgression));
	}
}
