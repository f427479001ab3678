/*
 * Holds the FTUE state: the current step, whether FTUE should play at all, the number of remaining
 * FTUE battles, and two combat-turn counters. It answers questions about the current step by
 * comparing the step's Context and SpecialCondition strings with the constants below.
 * OnFTUEStepDone runs a one-shot callback. It then reports completion to SDKManager once
 * IsFTUEComplete holds. Widget names are collected per scene through the SetValueIn... methods and
 * applied later, when RefreshPopup fetches StreetHUD or CombatHUD from PopupManager and activates
 * the matching descendants. Other members resolve combat actors through CombatVisualization for
 * highlighting, or turn a step's PreRunner string into an OverrideAICombatCommand.
 */
using QuareTor.Sdk.Core;
using QuareTor.Sdk.UX.Popup;
using Pegasus.Combat;
using Pegasus.Externals;
using Pegasus.Model;
using Pegasus.Model.Combat;
using Pegasus.UX.Popup;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Pegasus.FirstTimeUserExperience
{
    /// <summary>
    /// All FTUE state lives in instance fields. Nothing in this class resets them, so each value
    /// persists until one of its setters overwrites it.
    /// </summary>
    public class FTUEManager : SingletonMonoBehaviour<FTUEManager>
    {
        public const string s_currentCharacterInBattleIdentifier      = "CurrentCharacterInBattle";
        public const string s_currentCharacterEnergyIdentifier        = "CurrentCharacterEnergy";
        public const string s_mostVulnerableEnemyIdentifier           = "MostVulnerableEnemy";
        public const string s_firstEnemyWithActiveStatusEffectsIdentifier = "FirstEnemyWithActiveStatusEffects";

        /// <summary>
        /// Compared with FTUE.SpecialCondition by IsTooltipTutorialStep and
        /// ShouldWaitTillNextCombatTurnForFTUEStep, using exact, case-sensitive string.Equals.
        /// </summary>
        public const string s_specialConditionTooltipIdentifier       = "Tooltip";
        public const string s_specialConditionNextCombatTurnIdentifier = "OnNextCombatTurn";

        /// <summary>
        /// Compared with FTUE.Context. Within this class only Retirement, BattleStart and BattleEnd
        /// are checked, by ShouldShowRetirementScene, IsBattleStartStep and IsBattleEndStep.
        /// </summary>
        public const string s_contextRetirementIdentifier             = "Retirement";
        public const string s_contextBattleStartIdentifier            = "BattleStart";
        public const string s_contextBattleEndIdentifier              = "BattleEnd";
        public const string s_contextInGameEventTriggerIdentifier     = "InGameEventTrigger";
        public const string s_contextPopupBroughtToTopIdentifier      = "PopupBroughtToTop";
        public const string s_contextPopupOpenedIdentifier            = "PopupOpened";
        public const string s_contextPopupUIReadyIdentifier           = "PopupUIReady";

        /// <summary>
        /// ToggleFTUESpecificWidgets looks for this substring in a widget's parent name. A parent
        /// whose name contains it is activated together with the widget, so the widget cannot stay
        /// hidden under an inactive parent.
        /// </summary>
        internal static readonly string s_gridRearrangeInhibitor      = "GridRearrangeInhibitor";

        public const string s_reservedPrependKeywordForFTUEPopups     = "FTUE";
        /// <summary>
        /// StreetHUD and CombatHUD are const because RefreshPopup uses them as switch case labels,
        /// and a case label needs a compile-time constant.
        /// </summary>
        public const string s_streetHUDPopupName                      = "StreetHUD";
        public const string s_combatHUDPopupName                      = "CombatHUD";
        /// <summary>
        /// Marker looked for in a step's PreRunner. ParseRunnerData acts only when the string also
        /// splits on '_' into exactly three parts whose last two are integers, for example
        /// "ApplySkill_2_1".
        /// </summary>
        public const string s_applySkill                              = "ApplySkill";

        public static readonly string s_charactersLayer               = "Characters";
        public static readonly string s_uiOverlayLayer                = "UI Overlay";
        public static readonly string s_ftueUIOverlayLayer            = "FTUE UI Overlay";
        public static readonly string s_ftueCharacterLayer            = "FTUE Character Overlay";

        public static readonly string s_gedCharacterIdentifier        = "WorldEntity_";
        public static readonly int    s_numberOfCharactersForFirstFTUEBattle = 3;
        
        //======================================================= Variables

        private UnityAction _stepDoneCallback;

        /// <summary>
        /// Starts true. Once it is set to false, IsFTUEComplete reports completion at its first
        /// check and IsTooltipTutorialStep always returns false.
        /// </summary>
        private bool _shouldPlayFTUE = true;
        private bool _longTapReleaseOccurred;

        /// <summary>
        /// Defaults to 0, so HasRemainingFTUEBattles is false until SetRemainingFTUEBattles stores
        /// a positive value. A negative value also counts as none remaining.
        /// </summary>
        private int _remainingFTUEBattlesCount;

        /// <summary>
        /// Both maps stay null until the first SetValueIn... call creates them, which is why every
        /// reader checks for null. Keys are compared with popup.name in ToggleFTUESpecificWidgets.
        /// </summary>
        private Dictionary<string, List<string>> _sceneNameToEnabledWidgetsMap;
        private Dictionary<string, List<string>> _sceneNameToVisibleWidgetsMap;

        // ======================================================= Getters/Setters 

        public FTUE           CurrentFTUEStep              { get; private set; }
        public bool           ShouldPlayFTUE               { get { return _shouldPlayFTUE; } }
        /// <summary>
        /// Neither turn counter is changed in this class. HasAdvancedCombatTurn only compares them,
        /// so callers must keep both up to date.
        /// </summary>
        public int            CurrentCombatTurn            { get; set; }
        public int            CombatTurnOnLastFTUEStep     { get; set; }
        /// <summary>
        /// Set to true by DoRefreshPopup right after RefreshPopup returns. Nothing in this class
        /// sets it back to false.
        /// </summary>
        public bool           FinishedTogglingFTUESpecificWidgets { get; set; }
        /// <summary>
        /// Returns the live dictionary, not a copy, so callers that edit it change what
        /// ToggleFTUESpecificWidgets will apply. Both getters return null before anything has been
        /// added.
        /// </summary>
        public Dictionary<string, List<string>> SceneNameToEnabledWidgetsMap { get { return _sceneNameToEnabledWidgetsMap; } }
        public Dictionary<string, List<string>> SceneNameToVisibleWidgetsMap { get { return _sceneNameToVisibleWidgetsMap; } }

        // ======================================================= FUNCTIONS 

        //======================================================= General: When is FTUE Complete

        public bool IsFTUEComplete()
        {
            // The check order matters: an explicit opt-out wins before the debug preference or the
            // battle count is looked at.
            if(!ShouldPlayFTUE) 
            {
                return true;
            }

            // If BuildConfiguration is active and it has debug menu then set it to false and return true, if the FTUE choice is to skip
            if(BuildConfiguration.Active.ShowDebugMenu && PlayerPrefs.HasKey("FTUEChoice") && string.Equals(PlayerPrefs.GetString("FTUEChoice"), "Skip"))
            {
                // After this, later calls return at the first check without reading PlayerPrefs
                // again.
                SetShouldPlayFTUE(false);
                return true;
            }

            // Both conditions must hold. For example, 0 remaining battles with a step still set
            // gives false, and 1 remaining battle with no step also gives false.
            return !HasRemainingFTUEBattles() && CurrentFTUEStep == null;
        }

        public void SetCurrentFTUEStep(FTUE ftue)
        {
            CurrentFTUEStep = ftue;
        }

        public void SetShouldPlayFTUE(bool val)
        {
            _shouldPlayFTUE = val;
        }
        
        public void SetStepDoneCallback(UnityAction callback)
        {
            _stepDoneCallback = callback;
        }

        public bool GetLongTapReleaseOccurred()
        {
            return _longTapReleaseOccurred;
        }

        public void SetLongTapReleaseOccurred(bool val)
        {
            _longTapReleaseOccurred = val;
        }

        /// <summary>
        /// The callback is copied and cleared before it runs. It therefore fires at most once, and
        /// a callback that registers the next step's callback through SetStepDoneCallback is not
        /// wiped out afterwards.
        /// </summary>
        public void OnFTUEStepDone()
        {
            UnityAction callback = _stepDoneCallback;
            _stepDoneCallback = null;

            if (callback != null) 
            {
                callback();
            }

            // Checked after the callback, so any change the callback makes to the step or the
            // battle count is counted. TutorialCompleted is called on every OnFTUEStepDone while
            // the FTUE is complete, not only the first time.
            if(IsFTUEComplete()) 
            {
                SDKManager.Instance.TutorialCompleted();
            }
        }

        public bool ShouldShowRetirementScene()
        {
            if (CurrentFTUEStep != null && CurrentFTUEStep.Context.Equals(s_contextRetirementIdentifier))
            {
                return true;
            }

            return false;
        }

        // ======================================================= Episode 1 specific logic 
        
        public bool HasRemainingFTUEBattles()
        {
            return _remainingFTUEBattlesCount > 0;
        }

        public void SetRemainingFTUEBattles(int val)
        {
            _remainingFTUEBattlesCount = val;
        }
        /// <summary>
        /// Strictly greater. For example, CurrentCombatTurn 3 against CombatTurnOnLastFTUEStep 2
        /// gives true, while 2 against 2 gives false.
        /// </summary>
        public bool HasAdvancedCombatTurn() 
        {
            return CurrentCombatTurn > CombatTurnOnLastFTUEStep;
        }

        //======================================================= Get GameObjects For POI Highlights

        public Transform GetCurrentlySelectedActorTransform()
        {
            // Each getter in this group returns null when CombatVisualization has no matching
            // actor, so highlight code must handle a missing target. The Unit variants return the
            // character object, and the UI variants return its overlay.
            CombatVisualization.Actor curActor = CombatVisualization.Instance.GetCurrentlySelectedActor();

            return curActor != null ? curActor.Unit.gameObject.transform : null;
        }

        public Transform GetCurrentlySelectedActorUIOverlay()
        {
            CombatVisualization.Actor curActor = CombatVisualization.Instance.GetCurrentlySelectedActor();

            return curActor != null ? curActor.UI.gameObject.transform : null;
        }

        public Transform GetCurrentlySelectedActorEnergy()
        {
            CombatVisualization.Actor curActor = CombatVisualization.Instance.GetCurrentlySelectedActor();

            return curActor != null ? curActor.UI.EnergyBar.transform : null;
        }

        public Transform GetMostVulnerableEnemy()
        {
            CombatVisualization.Actor actor = CombatVisualization.Instance.GetMostVulnerableEnemy();

            return actor != null ? actor.Unit.gameObject.transform : null;
        }

        public Transform GetMostVulnerableEnemyUIOverlay()
        {
            CombatVisualization.Actor mostVulnerableEnemy = CombatVisualization.Instance.GetMostVulnerableEnemy();

            return mostVulnerableEnemy != null ? mostVulnerableEnemy.UI.gameObject.transform : null;
        }

        public Transform GetFirstEnemyWithActiveStatusEffects()
        {
            CombatVisualization.Actor actor = CombatVisualization.Instance.GetEnemyWithActiveStatusEffects();

            return actor != null ? actor.Unit.gameObject.transform : null;
        }

        public Transform GetFirstEnemyWithActiveStatusEffectsUIOverlay()
        {
            CombatVisualization.Actor firstEnemyWithActiveStatusEffects = CombatVisualization.Instance.GetEnemyWithActiveStatusEffects();

            return firstEnemyWithActiveStatusEffects != null ? firstEnemyWithActiveStatusEffects.UI.gameObject.transform : null;
        }
        
        /// <summary>
        /// Idempotent. Adding ("CombatHUD", "SkillButton") twice leaves a single entry, and each
        /// scene's list keeps the order in which names were first added.
        /// </summary>
        public void SetValueInSceneNameToEnabledWidgetsMap(string sceneName, string goName)
        {
            if (_sceneNameToEnabledWidgetsMap == null)
            {
                _sceneNameToEnabledWidgetsMap = new Dictionary<string, List<string>>();
            }

            if (!_sceneNameToEnabledWidgetsMap.ContainsKey(sceneName))
            {
                _sceneNameToEnabledWidgetsMap.Add(sceneName, new List<string>());
            }

            if (!_sceneNameToEnabledWidgetsMap[sceneName].Contains(goName))
            {
                _sceneNameToEnabledWidgetsMap[sceneName].Add(goName);
            }
        }

        public void SetValueInSceneNameToVisibleWidgetsMap(string sceneName, string goName)
        {
            if (_sceneNameToVisibleWidgetsMap == null)
            {
                _sceneNameToVisibleWidgetsMap = new Dictionary<string, List<string>>();
            }

            if (!_sceneNameToVisibleWidgetsMap.ContainsKey(sceneName))
            {
                _sceneNameToVisibleWidgetsMap.Add(sceneName, new List<string>());
            }

            if (!_sceneNameToVisibleWidgetsMap[sceneName].Contains(goName))
            {
                _sceneNameToVisibleWidgetsMap[sceneName].Add(goName);
            }
        }

        /// <summary>
        /// The flag is set as soon as RefreshPopup returns, whether or not the scene name matched
        /// one of its cases.
        /// </summary>
        public void DoRefreshPopup(string sceneName) 
        {
            RefreshPopup(sceneName);
            FinishedTogglingFTUESpecificWidgets = true;
        }

        /// <summary>
        /// Only the StreetHUD and CombatHUD names do anything. Any other scene name is ignored. The
        /// widgets are toggled on the popup instance that PopupManager passes to the callback.
        /// </summary>
        public void RefreshPopup(string sceneName)
        {
            switch (sceneName)
            {
                case FTUEManager.s_streetHUDPopupName:
                    PopupManager.Instance.Get<StreetHUD>((popup) => { ToggleFTUESpecificWidgets(popup); });
                    break;
                case FTUEManager.s_combatHUDPopupName:
                    PopupManager.Instance.Get<CombatHUD>((popup) => { ToggleFTUESpecificWidgets(popup); });
                    break;
                default:
                    break;
            }
        }

        public bool IsTooltipTutorialStep()
        {
            return ShouldPlayFTUE && CurrentFTUEStep != null && CurrentFTUEStep.SpecialCondition.Equals(FTUEManager.s_specialConditionTooltipIdentifier);
        }

        public bool ShouldWaitTillNextCombatTurnForFTUEStep()
        {
            return CurrentFTUEStep != null && CurrentFTUEStep.SpecialCondition.Equals(FTUEManager.s_specialConditionNextCombatTurnIdentifier);
        }

        public bool IsBattleStartStep()
        {
            return CurrentFTUEStep != null && CurrentFTUEStep.Context.Equals(FTUEManager.s_contextBattleStartIdentifier);
        }

        public bool IsBattleEndStep()
        {
            return CurrentFTUEStep != null && CurrentFTUEStep.Context.Equals(FTUEManager.s_contextBattleEndIdentifier);
        }
        
        /// <summary>
        /// Once the FTUE is complete, the stored widget lists are no longer applied, even though
        /// they are kept.
        /// </summary>
        public void ToggleFTUESpecificWidgets(PopupBase popup) 
        {
            if(IsFTUEComplete()) 
            {
                return;
            }

            // Keys must equal the popup GameObject's name exactly, since popup.name is the lookup
            // key.
            if (SceneNameToVisibleWidgetsMap != null && SceneNameToVisibleWidgetsMap.ContainsKey(popup.name)) 
            {
                foreach (string visibleWidgetGOName in SceneNameToVisibleWidgetsMap[popup.name]) 
                {
                    // Uses the first depth-first match. Names with no matching descendant are
                    // skipped without error.
                    GameObject go = FindChildRecursively(popup.transform.gameObject, visibleWidgetGOName);

                    if (go == null) 
                    {
                        continue;
                    }

                    if(go.transform.parent != null && go.transform.parent.name.Contains(s_gridRearrangeInhibitor)) 
                    {
                        go.transform.parent.gameObject.SetActive(true);
                    }

                    go.SetActive(true);
                }
            }

            // Unlike visible widgets, enabled widgets also get their Image component switched on,
            // for widgets that are active but drawn with a disabled Image.
            if (SceneNameToEnabledWidgetsMap != null && SceneNameToEnabledWidgetsMap.ContainsKey(popup.name)) 
            {
                foreach (string enabledWidgetGOName in SceneNameToEnabledWidgetsMap[popup.name]) 
                {
                    GameObject go = FindChildRecursively(popup.transform.gameObject, enabledWidgetGOName);

                    if (go == null) 
                    {
                        continue;
                    }

                    if(go.transform.parent != null && go.transform.parent.name.Contains(s_gridRearrangeInhibitor)) 
                    {
                        go.transform.parent.gameObject.SetActive(true);
                    }

                    go.SetActive(true);
                    Image img = go.GetComponent<Image>();

                    if (img != null) 
                    {
                        img.enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Precondition: CurrentFTUEStep must be set, because it is dereferenced without a null
        /// check. An empty or null PreRunner does nothing.
        /// </summary>
        public void ExecuteFTUEPreRunner() 
        {
            if (string.IsNullOrEmpty(CurrentFTUEStep.PreRunner)) 
            {
                return;
            }

            if (CurrentFTUEStep.PreRunner.Contains(s_applySkill)) 
            {
                ParseRunnerData(CurrentFTUEStep.PreRunner);
            }
        }

        private void ParseRunnerData(string data)
        {
            if (data.Contains(s_applySkill)) 
            {
                // For example, "ApplySkill_2_1" splits into ["ApplySkill", "2", "1"], which gives
                // target 2 and skill 1. Any other number of parts is ignored without error. A
                // non-numeric index makes int.Parse throw a FormatException.
                string[] applySkillData = data.Split('_');
        
                if (applySkillData.Length == 3) 
                {
                    // Throws instead of building a command around a null combat model.
                    if (GameManager.Instance.PegasusModel.Combat == null) 
                    {
                        throw new Exception("Trying to force AI to use a skill in combat using a pre-runner when the Combat Model is null");
                    }

                    ForceSkillInCombat(int.Parse(applySkillData[1]), int.Parse(applySkillData[2]));
                }
            }
        }

        /// <summary>
        /// The indices go to the command unchecked. The command is run through GameManager's
        /// Pipeline, not applied to the model directly.
        /// </summary>
        private void ForceSkillInCombat(int targetIndex, int skillIndex) 
        {
            GameManager.Instance.Pipeline.ExecuteCommand(
                new OverrideAICombatCommand(
                    GameManager.Instance.PegasusModel.Combat,
                    targetIndex,
                    skillIndex
                )
            );
        }

        /// <summary>
        /// Depth-first pre-order search. Each child's name is checked before its own children are
        /// searched, the root itself is never compared, and null is returned when nothing matches.
        /// </summary>
        private GameObject FindChildRecursively(GameObject go, string goName) 
        {
            for (int i = 0; i < go.transform.childCount; i++) 
            {
                if(go.transform.GetChild(i).gameObject.name.Equals(goName)) 
                {
                    return go.transform.GetChild(i).gameObject;
                }

                GameObject result = FindChildRecursively(go.transform.GetChild(i).gameObject, goName);
            
                if (result != null) 
                {
                    return result;
                }
            }

            return null;
        }
    }
}
