/*
 * Drives a character's Animator and look from gameplay state. Property setters and methods write
 * movement, combat, dash, click, hit and attack values to cached Animator parameter hashes, and
 * most setters skip the write when the value is unchanged. Awake seeds the Animator, snapshots the
 * renderer's materials and subscribes to the navigator's speed event. When metadata and both hand
 * containers are set, it also spawns hand items and registers animation event overrides. Switching
 * combat mode changes which item pair is visible and hands those items to the animation event
 * component. Fades put every body and item material on a dissolve shader and animate a fade float
 * in a coroutine; a request counter lets a newer fade stop an older one.
 */
using System.Collections;
using System.Collections.Generic;
using Pegasus.Character;
using Pegasus.Character.Item;
using Pegasus.Utils;
using Pegasus.UX;
using Pegasus.Combat;
using Pegasus.Navigation;
using UnityEngine;
using static Pegasus.Character.CharacterDefaultItems;

namespace Pegasus.Core
{
    [RequireComponent(typeof(Animator), typeof(PlayCharacterAnimationEvent))]
    public class CharacterAnimation : MonoBehaviour
    {
        /// <summary>
        /// If left unassigned, Awake looks for a UnitNavigator on the same GameObject. At runtime,
        /// assign through the Navigator property so the speed listener moves with it.
        /// </summary>
        [SerializeField] private UnitNavigator _navigator;

        [SerializeField] private SkinnedMeshRenderer _renderer;

        /// <summary>
        /// Replaces every renderer material slot while IsActiveInDialogue is false.
        /// </summary>
        [SerializeField] private Material _inactiveMaterial;

        [SerializeField] private Animator _animator;

        [SerializeField] private CharacterMetadata _metadata;

        [SerializeField] private PlayCharacterAnimationEvent _characterAnimEvent;

        [SerializeField] private Transform _itemRightHandContainer;

        [SerializeField] private Transform _itemLeftHandContainer;

        /// <summary>
        /// Anchor points handed to the animation event component in Awake. All start null until
        /// assigned in the inspector or through EffectPositions.
        /// </summary>
        [SerializeField] private CharacterEffectPositions _effectPositions = new CharacterEffectPositions { Head = null, Torso = null, RightHand = null, LeftHand = null, RightFoot = null, LeftFoot = null };

        [SerializeField] private float _height = 1.8f;

        /// <summary>
        /// Starts true, so characters begin in combat mode. The IsCombat setter only writes the
        /// Animator and swaps items when this value actually changes.
        /// </summary>
        private bool _isCombat = true;

        /// <summary>
        /// Set by HitEffect and cleared in the next LateUpdate, so at most one hit reaction is
        /// accepted per frame. Later HitEffect calls in the same frame are dropped entirely, status
        /// bools included.
        /// </summary>
        private bool _animOnCooldown;
        
        /// <summary>
        /// Taken from this GameObject in Awake and applied to every spawned item and its children.
        /// </summary>
        private int _characterLayer;
        
        // item container stuff
        private ItemPair _combatItems;

        /// <summary>
        /// True only when a combat item was actually spawned into the right container. While in
        /// combat, ToggleItems uses it to keep the typed right-hand item hidden.
        /// </summary>
        private bool _hasRightCombatItem;

        private bool _hasLeftCombatItem;

        /// <summary>
        /// Items shown outside combat; ChangeItems shows them when IsCombat is false and hides them
        /// otherwise.
        /// </summary>
        private ItemPair _locationItems;

        private bool _hasRightLocationItem;

        private bool _hasLeftLocationItem;

        /// <summary>
        /// Typed items keyed by Types and switched by ToggleItems. InstantiateItems replaces the
        /// whole dictionary.
        /// </summary>
        private Dictionary<Types, ItemPair> _items = new Dictionary<Types, ItemPair>();

        
        // animation variables
        private bool _isMoving;

        private bool _isClicked;

        /// <summary>
        /// Sent to the Animator as a float, both by its own setter and again each time IsMoving is
        /// set to false.
        /// </summary>
        private int _procrastinateId;

        private bool _dash;

        private bool _dashBackwards;

        // material switching
        private List<Material> _weaponMaterials = new List<Material>();
        
        /// <summary>
        /// Material array read from the renderer in Awake. It is the set restored when dialogue
        /// dimming ends and the set whose fade value SetFadeValue animates, so fades and shader
        /// swaps require a renderer at Awake.
        /// </summary>
        private Material[] _originalMaterials;

        /// <summary>
        /// True while a fade coroutine owns the effect. Clearing it makes a running fade leave its
        /// loop at the next check and skip its final step.
        /// </summary>
        private bool _isFading;

        /// <summary>
        /// Incremented by each fade coroutine; a coroutine keeps working only while its own copy
        /// still equals this value.
        /// </summary>
        private int _fadeRequest;

        /// <summary>
        /// Starts true because the renderer begins with its original materials.
        /// </summary>
        private bool _isActiveInDialogue = true;

        /// <summary>
        /// Animator parameter hashes are computed once, so the per-call setters avoid string
        /// lookups.
        /// </summary>
        private static readonly int _anmIsDead = Animator.StringToHash("IsDead");

        private static readonly int _anmIsDisabled = Animator.StringToHash("IsDisabled");

        private static readonly int _anmIsTaunted = Animator.StringToHash("IsTaunted");


        private static readonly int _anmTakeDamage = Animator.StringToHash("TakeDamage");

        private static readonly int _anmReceiveHealing = Animator.StringToHash("ReceiveHealing");

        private static readonly int _anmHitAnimIndex = Animator.StringToHash("HitAnimIndex");

        private static readonly int _anmHitReaction = Animator.StringToHash("HitReaction");


        private static readonly int _anmIsMoving = Animator.StringToHash("IsMoving");

        private static readonly int _anmIsWalking = Animator.StringToHash("IsWalking");

        private static readonly int _anmDash = Animator.StringToHash("UseDash");

        private static readonly int _anmDashBackwards = Animator.StringToHash("DashBackwards");


        private static readonly int _anmIsCombat = Animator.StringToHash("IsCombat");

        private static readonly int _anmCurrentAttack = Animator.StringToHash("CurrentAttack");

        private static readonly int _anmPerformAttack = Animator.StringToHash("PerformAttack");

        private static readonly int _anmAnimationOffset = Animator.StringToHash("AnimationOffset");

        private static readonly int _anmPlaybackSpeed = Animator.StringToHash("PlaybackSpeed");

        private static readonly int _anmIsClicked = Animator.StringToHash("IsClicked");

        private static readonly int _anmVictory = Animator.StringToHash("Victory");

        private static readonly int _anmProcrastinateId = Animator.StringToHash("ProcrastinateId");

        private static readonly int _anmItemId = Animator.StringToHash("ItemId");

        private static readonly int _anmSkillIndex = Animator.StringToHash("SkillIndex");

        private static readonly int _anmResetToIdle = Animator.StringToHash("ResetToIdle");

        /// <summary>
        /// Shader property id of the dissolve fade float that SetFadeValue writes.
        /// </summary>
        private static readonly int _shaderFade = Shader.PropertyToID("_Fade");

        public UnitNavigator Navigator
        {
            get => _navigator;
            // Removes the listener from the old navigator before adding it to the new one, so only
            // the current navigator drives playback speed. Assigning null just unsubscribes.
            set
            {
                if (_navigator != value)
                {
                    if (_navigator != null)
                    {
                        _navigator.OnMovementSpeedChanged.RemoveListener(OnMovementSpeedChanged);
                    }
                    
                    _navigator = value;
                    if (_navigator != null)
                    {
                        _navigator.OnMovementSpeedChanged.AddListener(OnMovementSpeedChanged);
                    }
                }
            }
        }

        public SkinnedMeshRenderer Renderer
        {
            get => _renderer;
            set => _renderer = value;
        }

        public Material InactiveMaterial
        {
            get => _inactiveMaterial;
            set
            {
                if (_inactiveMaterial != value)
                {
                    _inactiveMaterial = value;
                }
            }
        }

        public bool IsActiveInDialogue 
        {
            get => _isActiveInDialogue;
            // On a change, rewrites every renderer slot either to the inactive material or back to
            // the Awake snapshot. Does nothing if the renderer, inactive material or snapshot is
            // missing. Indexing the snapshot assumes the renderer still has the slot count it had
            // at Awake.
            set
            {
                if (_isActiveInDialogue != value)
                {
                    _isActiveInDialogue = value;
                    if (_renderer != null && _inactiveMaterial != null && _originalMaterials != null)
                    {
                        // Renderer.materials returns an array copy, so the edited array has to be
                        // assigned back for the change to apply.
                        Material[] materials = _renderer.materials;
                        
                        for (int i = 0; i < materials.Length; i++) 
                        {
                            if (_isActiveInDialogue)
                            {
                                materials[i] = _originalMaterials[i];
                            }
                            else
                            {
                                materials[i] = _inactiveMaterial;
                            }
                        }

                        _renderer.materials = materials;
                    }
                }
            }
        }

        public Animator Animator
        {
            get => _animator;
            set => _animator = value;
        }

        public CharacterMetadata Metadata
        {
            get => _metadata;
            set => _metadata = value;
        }

        public CharacterEffectPositions EffectPositions
        {
            get => _effectPositions;
            set => _effectPositions = value;
        }

        public PlayCharacterAnimationEvent CharacterAnimEvent
        {
            get => _characterAnimEvent;
            set => _characterAnimEvent = value;
        }

        public Transform ItemRightHandContainer
        {
            get => _itemRightHandContainer;
            set => _itemRightHandContainer = value;
        }

        public Transform ItemLeftHandContainer
        {
            get => _itemLeftHandContainer;
            set => _itemLeftHandContainer = value;
        }

        public float Height => _height;

        public bool IsMoving
        {
            get => _isMoving;
            // Every set clears a pending HitReaction trigger, even when the value is unchanged, so
            // movement can cut off a queued hit reaction.
            set
            {
                _animator.ResetTrigger(_anmHitReaction);

                if (_isMoving != value)
                {
                    // The assignment inside the call updates the field and the Animator in one
                    // step.
                    _animator.SetBool(_anmIsMoving, _isMoving = value);
                }

                if (_isMoving)
                {
                    // While moving, IsWalking is true only outside combat.
                    _animator.SetBool(_anmIsWalking, !_isCombat);
                }
                else
                {
                    // On stopping, reapplies the idle variant and randomizes the offset against
                    // the next state's length, since the Animator is then entering a transition.
                    _animator.SetFloat(_anmProcrastinateId, _procrastinateId);
                    RandomizeAnimationOffset(true);
                }
            }
        }

        public bool IsClicked
        {
            get => _isClicked;
            set
            {
                if (_isClicked != value)
                {
                    _isClicked = value;
                    _animator.SetBool(_anmIsClicked, value);
                }
            }
        }

        public int ProcrastinateId
        {
            get => _procrastinateId;
            set
            {
                _procrastinateId = value;
                _animator.SetFloat(_anmProcrastinateId, _procrastinateId);
            }
        }

        public bool IsCombat
        {
            get => _isCombat;
            // A change also swaps the visible item pair and randomizes the animation offset.
            // Setting the same value does nothing.
            set
            {
                if (_isCombat != value)
                {
                    _animator.SetBool(_anmIsCombat, _isCombat = value);

                    ChangeItems();
                    RandomizeAnimationOffset();
                }
            }
        }

        public void ResetToIdle()
        {
            // A trigger, so it stays set until a transition in the Animator consumes it.
            _animator.SetTrigger(_anmResetToIdle);
        }

        public void ChangeItems()
        { 
            // Starts null, so a hand with no item for the current mode sends null.
            CharacterItem   rightItemToSend = null;
            CharacterItem   leftItemToSend  = null;
                
            // Combat items are active only in combat and location items only outside it. Each
            // item's active state is set before the visible one is picked for sending.
            if (_combatItems.RightHandItem != null)
            {
                _combatItems.RightHandItem.gameObject.SetActive(_isCombat);
                if (_isCombat)
                {
                    rightItemToSend = _combatItems.RightHandItem;
                }
            }
            if (_combatItems.LeftHandItem != null)
            {
                _combatItems.LeftHandItem.gameObject.SetActive(_isCombat);
                if (_isCombat)
                {
                    leftItemToSend  = _combatItems.LeftHandItem;
                }
            }

            // The location checks run second, but they only assign when not in combat, so they
            // never overwrite a combat pick. Example: in combat with a right combat item and a
            // right location item, the combat item is shown, the location item is hidden, and the
            // combat item is sent.
            if (_locationItems.RightHandItem != null)
            {
                _locationItems.RightHandItem.gameObject.SetActive(!_isCombat);
                if (!_isCombat)
                {
                    rightItemToSend = _locationItems.RightHandItem;
                }
            }
            if (_locationItems.LeftHandItem != null)
            {
                _locationItems.LeftHandItem.gameObject.SetActive(!_isCombat);
                if (!_isCombat)
                {
                    leftItemToSend  = _locationItems.LeftHandItem;
                }
            }

            // Passes the items visible in the current mode to the animation event component.
            _characterAnimEvent.SetupItems(rightItemToSend, leftItemToSend);
        }

        public bool Dash
        {
            get => _dash;
            set
            {
                if (_dash != value)
                {
                    // The field is only written on a change, so the Animator is not written
                    // redundantly.
                    _dash = value;
                    _animator.SetBool(_anmDash, value);
                }
            }
        }

        public bool DashBackwards
        {
            get => _dashBackwards;
            set
            {
                if (_dashBackwards != value)
                {
                    _dashBackwards = value;
                    _animator.SetBool(_anmDashBackwards, value);
                }
            }
        }

        public void Victory()
        {
            // Fires the same Victory trigger that LevelUp uses.
            _animator.SetTrigger(_anmVictory);
        }
        
        public void LevelUp()
        {
            // Shares the Victory trigger, so level-up plays the victory animation.
            _animator.SetTrigger(_anmVictory);
        }

        public void PerformAttack(int attackIndex)
        {
            // Sets the skill index before the trigger, so the Animator transition can read the
            // index when it fires.
            _animator.SetFloat (_anmSkillIndex, attackIndex);
            _animator.SetTrigger(_anmPerformAttack);
        }

        public void HitEffect(int hitIndex, bool takeDamage, bool receiveHealing, bool isDisabled, bool isTaunted,
            bool isDead)
        {
            // While on cooldown, the whole call is ignored, including the status bools.
            if (!_animOnCooldown)
            {
                _animator.SetBool(_anmIsDisabled, isDisabled);
                _animator.SetBool(_anmIsTaunted, isTaunted);
                _animator.SetBool(_anmIsDead, isDead);

                _animator.SetInteger(_anmHitAnimIndex, hitIndex);
                // Damage only plays when there is no healing. Example: takeDamage true and
                // receiveHealing true give TakeDamage false and ReceiveHealing true.
                _animator.SetBool   (_anmTakeDamage, takeDamage && !receiveHealing);
                _animator.SetBool   (_anmReceiveHealing, receiveHealing);
                _animator.SetTrigger(_anmHitReaction);
                _animOnCooldown = true;

                RandomizeAnimationOffset();
            }
        }

        public void SetStatus(bool isDisabled, bool isTaunted)
        {
            // Updates the status bools without playing a hit reaction, and clears any queued
            // HitReaction trigger.
            _animator.SetBool(_anmIsDisabled, isDisabled);
            _animator.SetBool(_anmIsTaunted, isTaunted);
            _animator.ResetTrigger(_anmHitReaction);
        }

        public void FadeCharacter(bool fadeOut, float fadeTime = 1f)
        {
            // Sets the global dissolve texture before any shader switch.
            SetGlobalFloats.SetDissolveFadeTex();
            if (!Mathf.Approximately(0f, fadeTime))
            {
                if (!gameObject.activeSelf) //If we are canceling a fade coroutine
                {
                    // A coroutine cannot be started on an inactive GameObject. This also revives
                    // an object that a finished fade-out had deactivated.
                    gameObject.SetActive(true);
                }

                StartCoroutine(FadeCharacterCoroutine(fadeOut, fadeTime));
            }
            else
            {
                // A zero time snaps instead of animating. Clearing the flag stops a running fade.
                // A zero-time fade-out only switches to the dissolve shader; it leaves the object
                // active and the fade float unchanged.
                _isFading = false;
                SetShader(fadeOut ? EffectShaderType.Dissolve : EffectShaderType.Normal);

                if (!fadeOut && !gameObject.activeSelf)
                {
                    gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Setting _isFading to false stops an earlier fade at its next step. Each fade also takes
        /// a new request id, so an earlier fade stops even if it checks after this fade claims the flag.
        /// </summary>
        public IEnumerator FadeCharacterCoroutine(bool fadeOut, float fadeTime)
        {
            // Example: the first fade takes id 1. If a second fade starts, it takes id 2, and the
            // first sees 1 ≠ 2 at its next check and exits without its final step.
            int fadeRequest = ++_fadeRequest;
            if (_isFading)
            {
                _isFading = false;
                // Waits until the end of the frame before claiming the flag.
                yield return new WaitForEndOfFrame();
            }

            _isFading = true;
            SetShader(EffectShaderType.Dissolve);

            float currentTime = 0f;

            // Fade runs from 1 to 0 when fading out and from 0 to 1 when fading in, so a fade
            // value of 1 means fully visible.
            int startValue = fadeOut ? 1 : 0;
            int targetValue = fadeOut ? 0 : 1;

            while (currentTime < fadeTime && _isFading && fadeRequest == _fadeRequest)
            {
                // Example: fading out over 2 seconds, at 0.5 s the value is Lerp(1, 0, 0.25) =
                // 0.75.
                var currentValue = Mathf.Lerp(startValue, targetValue, currentTime / fadeTime);

                SetFadeValue(currentValue);
                
                yield return null;
                // Time advances after the yield, so the first frame writes exactly the start
                // value.
                currentTime += Time.deltaTime;
            }

            // Only a fade that ran to the end without being superseded snaps to its final value.
            // Fading in restores the Normal shader; fading out keeps Dissolve and deactivates the
            // GameObject.
            if (_isFading && fadeRequest == _fadeRequest)
            {
                SetFadeValue(fadeOut ? 0 : 1);

                if (!fadeOut)
                {
                    SetShader(EffectShaderType.Normal);
                }
                _isFading = false;

                if (fadeOut)
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Writes the fade float to every snapshot body material and every spawned item material.
        /// </summary>
        private void SetFadeValue(float value)
        {
            for (int i = 0; i < _originalMaterials.Length; i++)
            {
                _originalMaterials[i].SetFloat(_shaderFade, value);
            }
            
            for (int i = 0; i < _weaponMaterials.Count; i++)
            {
                _weaponMaterials[i].SetFloat(_shaderFade, value);
            }
        }

        /// <summary>
        /// Applies the effect shader through the EffectShaderHolder singleton to the body renderer
        /// and to each spawned item material. Like SetFadeValue, it needs the Awake snapshot to
        /// exist.
        /// </summary>
        public void SetShader(EffectShaderType type)
        {
            for (int i = 0; i < _originalMaterials.Length; i++)
            {
                EffectShaderHolder.Instance.SetShader(_renderer, type);
            }
            
            for (int i = 0; i < _weaponMaterials.Count; i++)
            {
                EffectShaderHolder.Instance.SetShader(_weaponMaterials[i], type);
            }
        }

        private void LateUpdate()
        {
            // Runs after all Updates of the frame, so HitEffect accepts input again on the next
            // frame.
            if (_animOnCooldown)
            {
                _animOnCooldown = false;
            }
        }

        private void Awake()
        {
            // Seeds the Animator with the current field values, so the Animator and the fields
            // agree from the start.
            _animator.SetBool(_anmDash, _dash);
            _animator.SetBool(_anmDashBackwards, _dashBackwards);
            _animator.SetBool(_anmIsMoving, _isMoving = false);
            _animator.SetInteger(_anmCurrentAttack, 0);
            _animator.ResetTrigger(_anmPerformAttack);
            RandomizeAnimationOffset();

            if (_renderer != null)
            {
                // Snapshot used by dialogue dimming and by fades; without a renderer here, those
                // features have no materials to work on.
                _originalMaterials = _renderer.materials;
            }
            
            if (_navigator == null)
            {
                _navigator = GetComponent<UnitNavigator>();
            }
            if (_navigator != null)
            {
                _navigator.OnMovementSpeedChanged.AddListener(OnMovementSpeedChanged);
            }

            if (_characterAnimEvent == null)
            {
                _characterAnimEvent = gameObject.GetComponent<PlayCharacterAnimationEvent>();
            }

            // Without metadata, Awake stops here: no items are spawned, no event data is set up
            // and ChangeItems is not called.
            if (_metadata == null)
            {
                return;
            }
            
            // Items are spawned only when both hand containers are set.
            if (_itemLeftHandContainer != null && _itemRightHandContainer != null)
            {
                _characterLayer = gameObject.layer;
                InstantiateItems();
                InstantiateEquipment();
                // Selects the Undefined item type: typed items that do not match are hidden, and
                // ItemId is written to the Animator.
                ToggleItems(Types.Undefined);
            }

            // Bodytype is assigned here and again inside SetupAnimationEventData.
            _characterAnimEvent.Bodytype      = _metadata.Bodytype;
            _characterAnimEvent.EffectPositions = _effectPositions;

            SetupAnimationEventData();
                
            ChangeItems();
        }
        
        /// <summary>
        /// Builds a key from the override type "Character", the character id and each event id,
        /// then registers each non-empty override event with the global AnimationEventTypeManager
        /// under that key. Each registered event id is also recorded in the component's
        /// BodytypeOverrides list.
        /// </summary>
        private void SetupAnimationEventData()
        {
            string bodytypeOverrideType = "Character";
            
            _characterAnimEvent.BodytypeOverrideTypeId = bodytypeOverrideType;
            _characterAnimEvent.Bodytype               = _metadata.Bodytype;

            string   characterId   = _metadata.AnimEventOverride.Id;
            _characterAnimEvent.CharacterId = characterId;

            var events = _metadata.AnimEventOverride.Events;

            // A null or empty event list registers nothing, but the character id is still
            // assigned.
            if (events != null && events.Count > 0)
            {
                for (int i = 0; i < events.Count; i++)
                {
                    AnimationEventTypeData.AnimEvent animEvent = events[i];

                    if (!animEvent.IsEmpty())
                    {
                        string animEventId    = animEvent.Id;
                        string animEventKey   = bodytypeOverrideType.ToAnimEventKey(characterId, animEventId);

                        AnimationEventTypeManager.Instance.AddEvent(animEventKey, animEvent);
                        
                        _characterAnimEvent.BodytypeOverrides.Add(animEventId);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh dictionary from the metadata items, spawning each hand item into its
        /// container. Entries where both hands are null are left out.
        /// </summary>
        private void InstantiateItems()
        {
            if (_metadata == null)
            {
                return;
            }

            var itemsDict = _metadata.CharacterItems;

            if (itemsDict == null)
            {
                return;
            }

            var items = new Dictionary<Types, ItemPair>();

            foreach (var item in itemsDict)
            {
                var itemType = item.Key;
                var rightItem = item.Value.RightHandItem;
                var leftItem = item.Value.LeftHandItem;

                // If a container is missing, the metadata reference is kept as is rather than
                // spawned.
                if (rightItem != null && _itemRightHandContainer != null)
                {
                    rightItem = InstantiateItem(rightItem, _itemRightHandContainer, _characterLayer);
                }

                if (leftItem != null && _itemLeftHandContainer != null)
                {
                    leftItem = InstantiateItem(leftItem, _itemLeftHandContainer, _characterLayer);
                }

                if (rightItem != null || leftItem != null)
                {
                    var itemPair = new ItemPair(rightItem, leftItem);
                    items.Add(itemType, itemPair);
                }
            }

            // Replaces the dictionary only after every entry has been built.
            _items = items;
        }

        private void InstantiateEquipment()
        {
            // Returns only when both containers are missing; combat items then check their own
            // container separately.
            if (_itemRightHandContainer == null && _itemLeftHandContainer == null)
            {
                return;
            }


            var        combatItems = _metadata.CombatItems;
            CharacterItem rightCombatItem = combatItems.RightHandItem;
            if (rightCombatItem != null && _itemRightHandContainer != null)
            {
                rightCombatItem = InstantiateItem(rightCombatItem, _itemRightHandContainer, _characterLayer);
                // The flag is set only when a combat item was spawned, which ToggleItems relies on
                // to decide what to hide.
                _hasRightCombatItem = true;
            }
            CharacterItem leftCombatItem = combatItems.LeftHandItem;
            if (leftCombatItem != null && _itemLeftHandContainer != null)
            {
                leftCombatItem = InstantiateItem(leftCombatItem, _itemLeftHandContainer, _characterLayer);
                _hasLeftCombatItem = true;
            }
            // When a container is missing, the pair keeps the unspawned metadata reference for
            // that hand.
            _combatItems = new ItemPair(rightCombatItem, leftCombatItem);

            var locationItems = _metadata.LocationItems;
            CharacterItem rightLocationItem = locationItems.RightHandItem;
            // Unlike combat items, location items are spawned without a container check. Awake
            // only calls this method when both containers exist.
            if (rightLocationItem != null)
            {
                rightLocationItem = InstantiateItem(rightLocationItem, _itemRightHandContainer, _characterLayer);
                _hasRightLocationItem = true;

            }
            CharacterItem leftLocationItem = locationItems.LeftHandItem;
            if (leftLocationItem != null)
            {
                leftLocationItem = InstantiateItem(leftLocationItem, _itemLeftHandContainer, _characterLayer);
                _hasLeftLocationItem = true;
            }
            _locationItems = new ItemPair(rightLocationItem, leftLocationItem);
        }

        /// <summary>
        /// Shows only the typed items whose key matches the given type, unless a mode item already
        /// occupies that hand. Example: type Sword in combat, with a right combat item and no left
        /// one: Sword's right item stays hidden and its left item is shown. All other typed items
        /// are hidden.
        /// </summary>
        public void ToggleItems(Types type)
        {
            if (_itemRightHandContainer == null && _itemLeftHandContainer == null)
            {
                return;
            }

            foreach (var item in _items)
            {
                // A type whose value is 0 never matches, so passing it hides every typed item.
                if (type == item.Key && type != 0)
                {
                    if (_itemRightHandContainer != null)
                    {
                        if (item.Value.RightHandItem != null && _isCombat)
                        {
                            item.Value.RightHandItem.gameObject.SetActive(!_hasRightCombatItem);
                        }
                        else if (item.Value.RightHandItem != null && !_isCombat)
                        {
                            item.Value.RightHandItem.gameObject.SetActive(!_hasRightLocationItem);
                        }
                    }

                    if (_itemLeftHandContainer != null)
                    {
                        if (item.Value.LeftHandItem != null && _isCombat)
                        {
                            item.Value.LeftHandItem.gameObject.SetActive(!_hasLeftCombatItem);
                        }
                        else if (item.Value.LeftHandItem != null && !_isCombat)
                        {
                            item.Value.LeftHandItem.gameObject.SetActive(!_hasLeftLocationItem);
                        }
                    }
                }
                else
                {
                    if (item.Value.RightHandItem != null && _itemRightHandContainer != null)
                    {
                        item.Value.RightHandItem.gameObject.SetActive(false);
                    }

                    if (item.Value.LeftHandItem != null && _itemLeftHandContainer != null)
                    {
                        item.Value.LeftHandItem.gameObject.SetActive(false);
                    }
                }
            }

            // The Animator receives the type's numeric value as a float.
            _animator.SetFloat(_anmItemId, (int)type);
        }

        private CharacterItem InstantiateItem(CharacterItem itemToInstantiate, Transform parent, int layer)
        {
            // Clones the item, moves it to the character's layer, and parents it with a zero local
            // position and rotation, so it sits exactly at the container's hand point.
            var spawnedItem = Instantiate(itemToInstantiate);
            spawnedItem.gameObject.ChangeAllLayersInGameObject(layer);
            spawnedItem.transform.parent = parent;
            spawnedItem.transform.localPosition = Vector3.zero;
            spawnedItem.transform.localRotation = Quaternion.identity;

            Renderer itemRenderer = spawnedItem.Renderer;

            if (itemRenderer != null)
            {
                // Every material of the clone is collected, so fades and shader swaps cover the
                // items as well as the body.
                var materials = itemRenderer.materials;

                for (int i = 0; i < materials.Length; i++)
                {
                    _weaponMaterials.Add(materials[i]);
                }
            }
            
            return spawnedItem;
        }

        private void OnMovementSpeedChanged(UnitNavigator navigator, UnitNavigation.Node node)
        {
            // Scales movement speed into playback speed. Example: a MovementSpeed of 5 gives a
            // PlaybackSpeed of 1.0.
            _animator.SetFloat(_anmPlaybackSpeed, navigator.MovementSpeed * 0.2f);
        }

        // animation event callbacks

        public void HitEventCallback(int remainingHits)
        {
            // Relays the animation event to the CombatVisualization singleton.
            CombatVisualization.Instance.HitEventCallback(remainingHits);
        }

        public void CurrentAttackEndTime(float animDuration)
        {
            // Relays the attack's animation duration to the CombatVisualization singleton.
            CombatVisualization.Instance.CurrentAttackEndTime(animDuration);
        }

        public void RandomizeAnimationOffset(bool onTransition = false)
        {
            // Picks a random start offset on layer 0. During a transition, the upper bound is the
            // next state's length in seconds; otherwise it is the length of the current clip info
            // array.
            _animator.SetFloat(_anmAnimationOffset, Random.Range(0f,
                onTransition ? _animator.GetNextAnimatorStateInfo(0).length
                             : _animator.GetCurrentAnimatorClipInfo(0).Length));
        }
    }
}
