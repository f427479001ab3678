/*
 * Places one character at a named navigation node of a location, loads and spawns its model and
 * name tag, and marks it as the giver of a daily, solo-clue or first-time-user battle mission by
 * swapping its shaders to an indicator variant. FillWithCharacter starts the load. The
 * mission-giver coroutines wait until the model exists before highlighting, and Update drops a
 * solo-clue role whose time has run out. Clicks arrive as OnPointerDown then OnMouseUp and go out
 * through onClicked unless the character is moving. Walking in and out is driven by the
 * UnitNavigator's DestinationReached event, and a finished walk-out removes the model and reports
 * to LocationController.
 */
namespace Pegasus.Location
{
    using Core;
	using QuareTor.Sdk.Audio;
	using QuareTor.Sdk.Core;
	using Model;
	using Model.Discovery;
	using Model.FirstTimeUserExperience;
    using Model.Missions;
    using Navigation;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.Events;
	using UX;
    using Utils;
    using TMPro;

    public class CharacterNode : MonoBehaviour
    {
        /// <summary>
        /// Data about the occupant; CoFillWithCharacter reads PlayerDiscovery.PlayerName for the
        /// name tag, so a profile passed in must have PlayerDiscovery set.
        /// </summary>
        public class PlayerInfoProfile
        {
            public bool isNPC;
            public PlayerDataInfoDiscovery PlayerDiscovery;
        }

        /// <summary>
        /// Name of the UnitNavigation node this slot stands on; CoFillWithCharacter resolves it to
        /// a node index, so it has to match an existing node.
        /// </summary>
        [HideInInspector][SerializeField] private string _navigationNodeName;
        /// <summary>
        /// Handed to CharacterAnimation.ProcrastinateId in SetupAnimations and again when a walk-in
        /// ends.
        /// </summary>
        [SerializeField] private Int32 _procrastinateId;
        /// <summary>
        /// Passed to CharacterAnimation.ToggleItems in SetupAnimations to choose what the model
        /// carries.
        /// </summary>
        [SerializeField] private Character.Item.Types itemType;

        private Boolean _isClicked;
        /// <summary>
        /// Invoked with this node on a completed click; it is called without a null check, so a
        /// listener must be assigned before the first click.
        /// </summary>
        public UnityAction<CharacterNode> onClicked;
        /// <summary>
        /// True between the navigator's OnStartMoving and OnEndMoving events; it blocks clicks and
        /// CanLeaveLocation.
        /// </summary>
        private Boolean _moving;
        private Boolean _occupied;
        private GameObject _character;
		private CharacterAnimation _characterAnimation;

        private UnitNavigator _navigator;
        private UnitNavigation.Node _navigationNode;

		public string NavigationNodeName { get { return _navigationNodeName; } set { _navigationNodeName = value; } }
        public Boolean IsClicked
        {
            get { return _isClicked; }
            set
            {
                // The value is mirrored to the CharacterAnimation only on a real change, and only
                // once the model and its animation exist.
                if (_isClicked != value)
                {
                    _isClicked = value;
                    
                    if (_characterAnimation != null)
                    {
                        _characterAnimation.IsClicked = value;
                    }
                }
            }
        }

        public Boolean Occupied { get { return _occupied; } set { _occupied = value; } }
        public UnitNavigation.Node NavigationNode { get { return _navigationNode; } }
		
		public String CharacterId { get { return _characterId; } }

        public Boolean MissionStarted;
        private String _characterId;
        private PlayerInfoProfile _playerProfile;
        public PlayerInfoProfile PlayerProfile
        {
            get { return _playerProfile; }
            set { _playerProfile = value; }
        }

        private DailyDungeonMission _dailyDungeonMission;
        private SoloClueMission _soloClueMission;
        private FTUEBattles _ftueMission;

        /// <summary>
        /// Polls the solo-clue timer every frame against the pipeline clock; at zero or below the
        /// role is dropped and the normal shaders return, so HasSpecialRole can turn false.
        /// </summary>
        void Update()
        {
            if (_soloClueMission != null)
            {
                if (_soloClueMission.GetTimeRemaining(GameManager.Instance.Pipeline.Time) <= 0)
                {
                    _soloClueMission = null;
                    RemoveHighLight();
                }
            }
        }

        public DailyDungeonMission DailyMission
        {
            get { return _dailyDungeonMission; }
        }

        public SoloClueMission SoloClue
        {
            get { return _soloClueMission; }
        }

        public FTUEBattles FTUEMission
        {
            get { return _ftueMission; }
        }

        public void SetAsFTUEMissionGiver(FTUEBattlesModel ftueBattlesModel, Int32 index)
        {
            StartCoroutine(CoSetAsFTUEMissionGiver(ftueBattlesModel, index));
        }

        /// <summary>
        /// The battle at position index of the remaining list is stored at once, so HasSpecialRole
        /// is already true while the model loads. After the model appears, the role is kept and
        /// highlighted only if that battle is the next one due; otherwise it is cleared.
        /// </summary>
        private IEnumerator CoSetAsFTUEMissionGiver(FTUEBattlesModel ftueBattlesModel, Int32 index)
        {
            _ftueMission = ftueBattlesModel.GetRemainingFTUEBattles()[index];

            // Highlighting needs the spawned model's renderers, so wait one frame at a time until
            // CoFillWithCharacter has instantiated it.
            while (_character == null)
            {
                yield return null;
            }

            if (ftueBattlesModel.IsNextFTUEBattle(_ftueMission.Id))
            {
                HighlightCharacter();
            }
            else
            {
                _ftueMission = null;
            }
        }

        public void SetAsSoloClueGiver(SoloClueMission mission)
        {
            StartCoroutine(CoSetAsSoloClueGiver(mission));
        }

        /// <summary>
        /// Uses the same wait-then-check pattern as the battle case: the mission is stored at once
        /// and highlighted only if it is not completed and has time left. For example, a remaining
        /// time of 0 clears it without highlighting.
        /// </summary>
        private IEnumerator CoSetAsSoloClueGiver(SoloClueMission mission)
        {
            _soloClueMission = mission;

            while (_character == null)
            {
                yield return null;
            }

            if (!mission.Completed && mission.GetTimeRemaining(GameManager.Instance.Pipeline.Time) > 0)
            {
                HighlightCharacter();
            }
            else
            {
                _soloClueMission = null;
            }
        }

        /// <summary>
        /// Unlike the other two setters, this highlights at once without waiting for the model, so
        /// it changes only the renderers already under this object.
        /// </summary>
        public void SetAsDailyMissionGiver(DailyDungeonMission mission)
        {   
            _dailyDungeonMission = mission;
            HighlightCharacter();
        }

        /// <summary>
        /// Swaps every material's shader on the active child skinned meshes to the Indicator entry
        /// looked up by the current shader in EffectShaderHolder. RemoveHighLight reverses this
        /// with the Normal entry.
        /// </summary>
        private void HighlightCharacter()
        {
            var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var renderer in renderers)
            {
                foreach (var t in renderer.materials)
                {
                    t.shader = AssetHolder<EffectShaderHolder>.Instance[t.shader].Indicator;
                }
            }
        }

        private void RemoveHighLight()
        {
            var renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (var renderer in renderers)
            {
                foreach (var t in renderer.materials)
                {
                    Debug.LogWarning("Removing Indicator: " + renderer.gameObject.name);
                    t.shader = AssetHolder<EffectShaderHolder>.Instance[t.shader].Normal;
                }
            }

        }

        /// <summary>
        /// Any assigned mission role counts; CanLeaveLocation uses this to keep mission givers in
        /// place.
        /// </summary>
        public Boolean HasSpecialRole()
        {
            if (_soloClueMission != null)
            {
                return true;
            }

            if (_dailyDungeonMission != null)
            {
                return true;
            }

            if (_ftueMission != null)
            {
                return true;
            }

            return false;
        }

        public Boolean CanLeaveLocation()
        {
            // A character may leave only once its model is spawned, it is standing still and it
            // holds no mission role.
            return _character != null && !_moving && !HasSpecialRole();
        }
        
        public void OnPointerDown()
        {
            // A press that starts while moving is ignored; OnMouseUp completes an armed press and
            // CancelButtonPress disarms it.
            if(_moving)
            {
                return;
            }
            mousedown = true;
        }

        private Boolean mousedown;
        
        public void OnMouseUp()
        {
			// onClicked fires only if the press was armed and the character is still not moving;
			// the flag is then always cleared, so a release with no matching press does nothing.
			if(mousedown && !_moving)
			{
                SingletonMonoBehaviour<AudioEventManager>.Instance.PlayEvent("Street/SFX/SFX_SelectCharacterWhoosh");
                onClicked.Invoke(this);
            }

            mousedown = false;
        }
        
        public void CancelButtonPress()
        {
            mousedown = false;
        }

        //Walking in animation
        public void OnWalkedIn(UnitNavigator navigator, UnitNavigation.Node node)
        {
            // Runs once on arrival at the slot: reapplies the procrastinate id, turns to the
            // node's stored rotation and unsubscribes so later arrivals don't repeat this.
            if (_characterAnimation != null)
            {
                _characterAnimation.ProcrastinateId = _procrastinateId;
            }

            _navigator.RotateTo(_navigationNode.Rotation);
            _navigator.DestinationReached.RemoveListener(OnWalkedIn);
        }

        //Walking out animation
        public void OnWalkedOut(UnitNavigator navigator, UnitNavigation.Node node)
        {
            // The name tag is removed by destroying the parent of the first TextMeshProUGUI found
            // under the model's parent, then the model itself.
            if(_character.transform.parent.gameObject != null)
            {
                var nametext = _character.transform.parent.gameObject.GetComponentInChildren<TextMeshProUGUI>();
                if(nametext != null && nametext.transform.parent.gameObject != null)
                {
                    Destroy(nametext.transform.parent.gameObject);
                }
            }
            Destroy(_character);
            _character = null;
            // The collider goes too, so the emptied slot no longer receives mouse events.
            Destroy(GetComponent<Collider>());
            _navigator.DestinationReached.RemoveListener(OnWalkedOut);

            // The location is told only after the model, tag and collider are gone.
            LocationController.Instance.OnCharacterWalkOutCompleted();
        }

        public void WalkOut(float delay = 0f)
        {
            StartCoroutine(CoWalkOut(delay));
        }

        public IEnumerator CoWalkOut(float delay)
        {
            // After the delay, pick a random Escape-tagged node and travel there; OnWalkedOut runs
            // on arrival. If no such node exists, the character stays where it is.
            yield return new WaitForSeconds(delay);
            
            List<int> nodes = new List<int>();
            var tags = new string[] { "Escape" };
            UnitNavigation.Instance.FindAllNodesWithTag(ref nodes, (int)UnitNavigationTags.GetMask(tags).Value);

            if(nodes.Count == 0)
            {
                Debug.LogError("CoWalkOut: Cannot find any node with tag Escape");
                yield break;
            }

            // Integer Random.Range excludes its upper bound, so with 3 escape nodes the pick is
            // index 0, 1 or 2.
            var target = nodes[UnityEngine.Random.Range(0, nodes.Count)];

            _navigator.TravelTo(target);
            _navigator.DestinationReached.AddListener(OnWalkedOut);
        }

		/// <summary>
		/// Callback from CharacterLoader; the prefab is stored before the flag that
		/// CoFillWithCharacter polls is set.
		/// </summary>
		private void CharacterLoaded(GameObject loadedPrefab)
		{
			Prefab = loadedPrefab;
			_characterLoaded = true;
		}
        private Boolean _characterLoaded;
	
        public void FillWithCharacter(String characterId, GameObject nameprefab, PlayerInfoProfile profile, Boolean walkIn = false, float delay = 0f, Boolean useVisualId=true)
        {
            // An empty id, or one shorter than four characters, is replaced by a random non-clone
            // id from the characters list; e.g. "abc" is replaced. The replacement is what gets
            // stored and loaded.
            if (String.IsNullOrEmpty(characterId) || characterId.Length < 4)
            {
                Debug.LogWarning("FillWithCharacter: Invalid character id:" + characterId);
                List<Characters> characters = GameManager.Instance.Pipeline.ContentManager.GetContent<CharactersList>("BinaryGed/CharactersList").FindAll(item => !item.Clone);
                characterId = characters[UnityEngine.Random.Range(0, characters.Count)].Id;
            }

            // The slot is marked occupied and the id recorded at once, before the coroutine's load
            // finishes.
            _occupied = true;
            _characterId = characterId;
            StartCoroutine(CoFillWithCharacter(characterId, nameprefab, profile, walkIn, delay, useVisualId));
        }

        private IEnumerator CoFillWithCharacter(String characterId, GameObject nameprefab, PlayerInfoProfile profile, Boolean walkIn = false, float delay = 0, Boolean useVisualId = true)
        {
            // The flag is reset so that a flag left set by an earlier load cannot let this run
            // continue before its own callback.
            _characterLoaded = false;
            _characterId = characterId;
            _playerProfile = profile;
            
            // By default the id is mapped through CharacterHelpers.GetCharacterVisualId before
            // loading; with useVisualId false the id is loaded as given.
            if (useVisualId)
            {
                SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(CharacterHelpers.GetCharacterVisualId(characterId), CharacterLoaded);
            }
            else
            {
                SingletonMonoBehaviour<CharacterLoader>.Instance.LoadCharacter(characterId, CharacterLoaded);
            }

		    while(!_characterLoaded)
			{
				yield return null;
			}
		
            _character = Instantiate(Prefab, Vector3.zero,Quaternion.identity);
            _character.transform.SetParent(transform, false);
			
            GameObject nameTag = Instantiate(nameprefab, Vector3.zero,Quaternion.identity);
            nameTag.transform.SetParent(transform, false);
            
            // The model goes to the named node: the navigator is moved to its index, then the
            // node's position and rotation are applied to this transform.
            Int32 nodeIndex = UnitNavigation.Instance.FindNodeWithName(_navigationNodeName);
            _navigationNode = UnitNavigation.Instance.Nodes[nodeIndex];

            _navigator = GetComponent<UnitNavigator>();
            _navigator.MoveToNode(nodeIndex);

             CharacterAnimation animator = _character.GetComponent<CharacterAnimation>();
             if (animator != null)
             {
                 animator.IsCombat = false; 
             }
            if(animator != null)
            {
                // The tag sits 0.2 above the model's height; a height of 1.8 puts it at local y
                // 2.0.
                nameTag.transform.localPosition = new Vector3(0, animator.Height + 0.2f, 0);
            }
            nameTag.GetComponentInChildren<TextMeshProUGUI>().text = _playerProfile.PlayerDiscovery.PlayerName;
            
         
            transform.position = _navigationNode.Position;
            _navigator.RotateTo(_navigationNode.Rotation);
        
            // Added here because mouse events need a collider on this object.
            var collider = gameObject.AddComponent<CapsuleCollider>();
            // The capsule spans the model's full height, centred at half of it, when the model has
            // a CharacterAnimation.
            if (animator != null)
            {
                collider.height = animator.Height;
                collider.center = new Vector3(0, animator.Height * 0.5f, 0);
            }
            
            SetupAnimations();
           

            // Walk-in snaps the navigator to a random Spawn-tagged node, then after the delay
            // travels back to the slot's node. At least one Spawn node must exist.
            if (walkIn)
            {
                var nodes = new List<int>();
                var tags = new string[] { "Spawn" };
                UnitNavigation.Instance.FindAllNodesWithTag(ref nodes, (int)UnitNavigationTags.GetMask(tags).Value);
                var spawnNode = nodes[UnityEngine.Random.Range(0, nodes.Count)];
                _navigator.MoveToNode(spawnNode);
                StartCoroutine(WalkIn(delay, nodeIndex));
            }
		}

        private GameObject Prefab;

        private IEnumerator WalkIn(float delay, Int32 nodeIndex)
        {    
            yield return new WaitForSeconds(delay);
            
            _navigator.TravelTo(nodeIndex);
            _navigator.DestinationReached.AddListener(OnWalkedIn);
        }

        /// <summary>
        /// Navigator callbacks registered in SetupAnimations; they keep _moving and the animation's
        /// moving state in step with the navigator.
        /// </summary>
        private void StartMoving(UnitNavigator navigator, UnitNavigation.Node node)
        {
            _moving = true;
            _characterAnimation.IsMoving = true;
        }

        private void EndMoving(UnitNavigator navigator, UnitNavigation.Node node)
        {
            _moving = false;
            _character.GetComponent<CharacterAnimation>().IsMoving = false;
        }
        
        /// <summary>
        /// Caches the model's CharacterAnimation. If it exists, applies the procrastinate id and
        /// items, links it to this object's UnitNavigator and subscribes to start and end moving.
        /// Without it, _moving stays false.
        /// </summary>
        internal void SetupAnimations()
        {
            _characterAnimation = _character.GetComponent<CharacterAnimation>();

            if (_characterAnimation != null)
            {
                _characterAnimation.ProcrastinateId = _procrastinateId;
                _characterAnimation.ToggleItems(itemType);
                
                var animator = GetComponent<UnitNavigator>();
                _characterAnimation.Navigator = animator;
                animator.OnStartMoving.AddListener(StartMoving);
                animator.OnEndMoving.AddListener(EndMoving);
            }
        }
    }
}
