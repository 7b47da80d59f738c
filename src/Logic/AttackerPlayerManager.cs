/*
 * Runs the player's aiming and ranged attacks on top of the general attacker logic, with melee
 * raycasts taken from the scene camera. Equipment events record the tool in the hand slot and the
 * quiver slot, and show or hide the ammunition mesh. Holding the aim input in TickElement plays
 * the start and loop aim animations, and releasing it cancels them. The shoot input plays a shoot
 * animation whose attack animation event reaches AttackEventPublishedHandler, which throws the
 * held tool or fires one piece of ammunition. Shared flags gate aiming, interaction and reloading,
 * and a health listener starts and stops a low-health sound.
 */
using System;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Animator.Logic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Helpers;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Construction.Data;
using ElleLia.VF.Extraction.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Movement.Data;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Terrain.Data;
using ElleLia.VF.Visualization.Logic;
using GameCreator.Runtime.Characters;
using UnityEngine;
using Ray = UnityEngine.Ray;
using Object = UnityEngine.Object;

namespace ElleLia.VF.Combat.Logic
{
    /// <summary>
    /// Input, camera, equipment, inventory, movement and interaction elements are looked up here,
    /// and the aim flags below are shared between the tick, the input handler, the animation
    /// callbacks and the equipment handlers.
    /// </summary>
    internal class AttackerPlayerManager : AttackerObjectManager, IAttackerPlayer
    {
        protected readonly IInputSceneManager _inputSceneManager;
        protected ICameraSceneManager _camera;
        protected IEquipmentPlayerManager _equipmentManager;
        protected IInventoryObjectManager _inventoryManager;
        protected IMovementPlayerManager _movementManager;
        protected IInteractionPlayerManager _interactionManager;

        protected bool _isReloading;
        protected bool _isAiming;
        protected bool _isShooting;
        protected bool _isStartingAiming;
        protected bool _isCancelingAiming;
        protected bool _isSwitchingAmmunition;
        /// <summary>
        /// Set when ammunition is switched while a shootable is in hand, and cleared by the next
        /// tick that gets past TickElement's early return.
        /// </summary>
        protected bool _isFirstFrame;
        /// <summary>
        /// Tracks the last low-health state so the sound is posted or stopped only when the state
        /// changes, not on every health update.
        /// </summary>
        protected bool _isLowHealth;

        /// <summary>
        /// Set together with _currentMainHandTool in OnEquipHandler and cleared together in
        /// OnUnequippedHandler, so a non-null stack implies a non-null tool.
        /// </summary>
        private EquipmentSlot _currentMainHandEqStack;
        private EquipmentSlot _currentAmmunitionEqStack;
        private ToolItem _currentMainHandTool;

        private IExhaustibleStatistic _health;
        /// <summary>
        /// Flipped by ToggleAlternativeBowArms to pick which of the two opposite offsets to apply
        /// next.
        /// </summary>
        private bool _alternativeArmsMode;

        /// <summary>
        /// Attack raycasts start at the camera and follow its forward axis rather than the
        /// character's body.
        /// </summary>
        protected override Vector3 AttackRaycastOrigin => _camera.Camera.transform.position;
        protected override Vector3 AttackRaycastDirection => _camera.Camera.transform.forward;
        public event BoolDelegate CanAimDelegate;
        public bool IsEquippedTool => IsEquippingAimingTool();
        public bool IsAiming => _isAiming;
        public bool IsStartingAiming => _isStartingAiming;


        /// <summary>
        /// Scene-level elements are resolved here, while elements on the player's own container
        /// wait for InitializeElement.
        /// </summary>
        public AttackerPlayerManager(IObjectContainer p_container, AttackerObjectConfigSO p_config) : base(p_container, p_config)
        {
            _camera = Container.Scene.GetElement<ICameraSceneManager>(true);
            _inputSceneManager = Container.Scene.GetElement<IInputSceneManager>(true);
        }

        public override void InitializeElement()
        {
            // Base initialization runs first so _statistics, _animatorManager and _combat are
            // available to the lines below.
            base.InitializeElement();
            _interactionManager = Container.GetElement<IInteractionPlayerManager>(true);
            _movementManager = Container.GetElement<IMovementPlayerManager>(true);
            _equipmentManager = Container.GetElement<IEquipmentPlayerManager>(true);
            _inventoryManager = Container.GetElement<IInventoryObjectManager>(true);

            _equipmentManager.OnEquipped += OnEquipHandler;
            _equipmentManager.OnUnequipped += OnUnequippedHandler;
            _equipmentManager.OnToggledItemsInHands += ToggledItemsInHandHandler;
            // Only raises a flag here; OnEquipHandler reads it when the new quiver item arrives.
            _equipmentManager.OnSwitched += () => _isSwitchingAmmunition = true;

            // A jump drops every aim, reload and shoot flag at once, so no aim phase survives
            // leaving the ground.
            _movementManager.OnJumped += () => ResetFlags();
            _interactionManager.CanInteract += CanInteract;
            _inputSceneManager.GameplayInputLayout.CombatAimShoot.OnPerformed += AimShootPerformedHandler;

            // Without a statistics element there is no health to watch, and _health stays null,
            // which DisposeElement checks before unsubscribing.
            if (_statistics == null)
                return;
            _health = _statistics.GetExhaustibleStatistic(new UintID(196619u), true);
            _health.OnValueUpdate += CheckPlayerLowHealth;
        }

        public override void DisposeElement()
        {
            base.DisposeElement();
            _inputSceneManager.GameplayInputLayout.CombatAimShoot.OnPerformed -= AimShootPerformedHandler;
            if (_health != null)
                _health.OnValueUpdate -= CheckPlayerLowHealth;
            // Stops the low-health sound on disposal even if it was never posted.
            _combat.Config.PlayerLowHealthSfxEvent.Stop(Container.GameObject);
        }

        public override void TickElement()
        {
            base.TickElement();
            // While reloading, airborne, jumping or mid-shot, aim state is left untouched, so
            // releasing the aim input during a reload has no effect until the reload ends.
            if (_isReloading || !_movementManager.IsGrounded || _movementManager.IsJumping || _isShooting)
                return;

            if (_inputSceneManager.GameplayInputLayout.CombatAim.Action.IsPressed())
            {
                // Disable Aiming if cannot Aim
                if (!CanAim())
                {
                    // Losing the ability to aim while holding the input (for example starting to
                    // sprint) cancels an active aim.
                    if (_isAiming)
                        DisableAim();
                    return;
                }
                else
                {
                    // Aim only starts when no interaction animation is playing, so holding the
                    // input during one starts aiming as soon as it ends.
                    if (!_isAiming && !_interactionManager.IsInAnimation)
                        EnableAim();
                }
            }
            else
            {
                // Releasing during the start animation passes the unplayed fraction of the current
                // base-layer state: at normalizedTime 0.3 the offset is 0.7.
                if (_isAiming && _isStartingAiming)
                {
                    var stateInfo = _animatorManager.Animator.GetCurrentAnimatorStateInfo(0);
                    DisableAim(1.0f - stateInfo.normalizedTime);
                }
                else if (_isAiming)
                {
                    DisableAim();
                }
            }

            if (_isFirstFrame)
                _isFirstFrame = false;
        }

        /// <summary>
        /// Gives the held tool's surface hit sound, or null when the hand holds no ToolItem.
        /// </summary>
        protected override AK.Wwise.Event GetToolHitEvent()
        {
            var item = _equipmentManager.GetItemInHand<ToolItem>();
            return item != null ? item.SurfaceHitEvent : null;
        }

        protected override Item GetAttackItem()
        {
            // Null when nothing is in the hand slot.
            return _currentMainHandEqStack?.ItemStack.Item;
        }

        /// <summary>
        /// The start animation plays first and the loop animation is queued after it;
        /// _isStartingAiming stays true until the start animation ends.
        /// </summary>
        private void EnableAim()
        {
            _isAiming = true;
            _isCancelingAiming = false;
            _isStartingAiming = true;

            // Play Start Aiming Animation
            var startTask = _animatorManager.Play(_combat.Config.AimStartAnimationDefinition, new AnimationPlayConfiguration()
            {
                Config = new ConfigGesture()
                {
                    TransitionIn = 0f,
                    TransitionOut = 0f,
                    Speed = 1f
                },
            });
            // Composite movement is turned off only once the start animation has finished, not
            // when aiming begins.
            startTask.Ended(() =>
            {
                _movementManager.DisableComposite = true;
                _isStartingAiming = false;
            });

            // Play Loop Aiming Animation
            _animatorManager.Play(_combat.Config.AimLoopAnimationDefinition, new AnimationPlayConfiguration()
            {
                Config = new ConfigGesture()
                {
                    TransitionIn = 0f,
                    TransitionOut = 0f,
                    Speed = 1f
                },
                PlayMode = PlayMode.AlwaysRestart
            });
        }

        /// <summary>
        /// Public, so other code can cancel aiming; p_silent is forwarded to the cancel animation's
        /// play configuration.
        /// </summary>
        public void DisableAim(float p_offset = 0f, bool p_silent = false)
        {
            _isAiming = false;
            _isStartingAiming = false;

            // Play Cancel Aim Animation
            var cancelTask = _animatorManager.Play(_combat.Config.AimCancelAnimationDefinition, new AnimationPlayConfiguration()
            {
                PlayMode = PlayMode.IgnoreIfPlaying,
                ClearQueue = true,
                Silent = p_silent
            });
            // If Play returns no task, movement and the canceling flag are left as they were.
            if (cancelTask == null)
                return;
            _movementManager.DisableComposite = false;
            _isCancelingAiming = true;
            // The cancel task is marked for forced dequeue and clears _isCancelingAiming when it
            // ends, which lets CanInteract allow interaction again.
            cancelTask.ForceDequeue = true;
            cancelTask.Ended(() => _isCancelingAiming = false);
        }

        /// <summary>
        /// The projectile itself is not spawned here: the shoot animation's attack event later
        /// calls AimAttack through AttackEventPublishedHandler.
        /// </summary>
        private void AimShootPerformedHandler()
        {

            if (!_isAiming)
                return;
            // Play Shooting Animation
            var shootTask = _animatorManager.Play(_combat.Config.AimShootAnimationDefinition, new AnimationPlayConfiguration()
            {
                ClearQueue = true
            });
            if (shootTask == null)
                return;
            // TickElement skips all aim handling while _isShooting is true, until the shoot
            // animation ends.
            _isShooting = true;
            shootTask.Ended(() => _isShooting = false);
            if (_currentMainHandTool.AimType == AimType.Throw)
                _animatorManager.ExitSet(null);
        }

        /// <summary>
        /// Does nothing unless the hand holds a tool that can aim; any other AimType value falls
        /// through the switch without an attack.
        /// </summary>
        private void AimAttack()
        {
            if (!IsEquippingAimingTool())
                return;
            switch (_currentMainHandTool.AimType)
            {
                case AimType.Throw:
                    Throw();
                    break;
                case AimType.Shoot:
                    Shoot();
                    break;
            }
        }

        /// <summary>
        /// Screen centre at the near clip plane becomes the spawn point: on a 1920 by 1080 screen
        /// that is pixel (960, 540).
        /// </summary>
        private void Throw()
        {
            var pos = new Vector3(Screen.width / 2, Screen.height / 2, Camera.main.nearClipPlane);
            var spawningTarget = Camera.main.ScreenToWorldPoint(pos);
            var camRot = Camera.main.transform.rotation;
            // The thrown copy is made from the held object, whose collider OnEquipHandler turned
            // off, so its colliders are re-enabled below.
            var throwableGo = Container.Scene.InstantiatePrefab(_currentMainHandEqStack.GO, spawningTarget, camRot);
            // After taking the camera's rotation the instance is turned 90 degrees about its own X
            // axis.
            throwableGo.transform.Rotate(new Vector3(90, 0, 0), Space.Self);
            var proj = throwableGo.GetComponent<Projectile>();
            proj.OnHit += ProjectileHitHandler;
            // Throw damage is the base damage scaled by ThrowableAttackModifier: 10 damage with a
            // modifier of 1.5 gives 15.
            proj.Launch(_combat.Config.ThrowableForce, GetDamage() * _combat.Config.ThrowableAttackModifier, _combat.Config.HitLayers);
            var throwableColliders = throwableGo.GetComponentsInChildren<Collider>();
            foreach (var c in throwableColliders)
            {
                c.enabled = true;
            }

            if (proj.gameObject.TryGetComponent<PickableObjectInstaller>(out var poi))
            {
                // The thrown instance is excluded from saving as a pickable object.
                poi.Manager.CanSaveObject = false;
            }

            // Unequip Tool
            var itemToThrow = _currentMainHandEqStack.ItemStack.Item;
            _equipmentManager.UnEquip(itemToThrow);
            _inventoryManager.Remove(itemToThrow, 1);
        }

        /// <summary>
        /// Fires one piece of ammunition from where the quiver's ammunition mesh currently sits,
        /// then reloads if any remain.
        /// </summary>
        private void Shoot()
        {
            if (!HasAmmunition())
                return;

            // Spawn Ammunition GameObject
            var pos = _currentAmmunitionEqStack.GO.transform.position;
            var rot = _currentAmmunitionEqStack.GO.transform.rotation;
            var itemPrefab = (_currentAmmunitionEqStack.ItemStack.Item as ToolItem).EquippableData.GetPrefab();
            var shootableGO = Container.Scene.InstantiatePrefab(itemPrefab);
            shootableGO.transform.parent = null;
            shootableGO.transform.SetPositionAndRotation(pos, rot);
            var proj = shootableGO.GetComponent<ArrowProjectile>();
            proj.OnHit += ProjectileHitHandler;
            proj.Setup(_movementManager.CameraHolder);
            // The shootable force is passed negated, unlike the throw path.
            proj.Launch(-_combat.Config.ShootableForce, GetDamage() * _combat.Config.ShootableAttackModifier, _combat.Config.HitLayers);

            // Cleared at once; DisableAim below plays the cancel animation, silently before a reload.
            _isAiming = false;

            // The fired piece is hidden and removed from the inventory before the reload check, so
            // HasAmmunition below sees the remaining count.
            ToggleAmmunition(false);
            RemoveAmmunition();

            // Disable Aiming And Play Reload Animation
            if (HasAmmunition())
            {
                _isReloading = true;
                DisableAim(0, true);
                // The ammunition mesh reappears when the reload animation starts, and aiming can
                // resume only after it ends and clears _isReloading.
                _animatorManager.Play(_combat.Config.ReloadAnimationDefinition, new AnimationPlayConfiguration()
                {
                    PlayMode = PlayMode.AlwaysRestart
                }).Started(() => ReloadAmmunition()).Ended(() => _isReloading = false);
            }
            else
            {
                DisableAim();
            }
        }

        /// <summary>
        /// Each projectile is parented to what it hit with its world pose kept, then destroyed
        /// after 60 seconds whether or not it stuck.
        /// </summary>
        private void ProjectileHitHandler(Projectile p_proj, RaycastHit p_hit)
        {
            var destroyDelayInSeconds = 60f;
            var layer = p_hit.transform.gameObject.layer;
            switch (layer)
            {
                case (int)LayerId.Terrain:
                    if (HitTerrain(p_hit))
                    {
                        p_proj.transform.SetParent(_terrain.MainTerrain.transform, true);
                    }
                    break;
                case (int)LayerId.TargetLimb:
                    // Sticks to a limb only if the limb's minimum size is at least the
                    // projectile's size; with the default Large, smaller projectiles stick as
                    // well, assuming the usual enum ordering.
                    if (HitTarget(p_hit, out var limb, p_proj) && limb.StickingProjectileMinSize >= p_proj.Size)
                    {
                        p_proj.transform.SetParent(limb.transform.parent, true);
                    }
                    break;
                default:
                    if (HitSurface(p_hit, out var s) && s.Config.StickProjectiles)
                    {
                        p_proj.transform.SetParent(s.transform, true);
                    }
                    break;
            }

            p_proj.ResetGameObjectLayer();
            // Unsubscribing means each projectile is handled by at most one hit.
            p_proj.OnHit -= ProjectileHitHandler;
            Object.Destroy(p_proj.gameObject, destroyDelayInSeconds);
        }

        /// <summary>
        /// Clears the aim, reload and shoot flags without touching animations or composite
        /// movement.
        /// </summary>
        private void ResetFlags()
        {
            _isAiming = false;
            _isReloading = false;
            _isStartingAiming = false;
            _isCancelingAiming = false;
            _isShooting = false;
        }

        /// <summary>
        /// Compares health with a fraction of its maximum: max 100 and threshold 0.25 give 25, so
        /// health 25 posts the sound and rising to 30 stops it.
        /// </summary>
        private void CheckPlayerLowHealth()
        {
            var currentHealth = _health.GetValue();
            var maxHealth = _health.MaxValue;
            var minHealth = maxHealth * _combat.Config.PlayerLowHealthAudioThreshold;
            var isLowHealth = currentHealth <= minHealth;

            if (!_isLowHealth && isLowHealth)
            {
                _isLowHealth = true;
                _combat.Config.PlayerLowHealthSfxEvent.Post(Container.GameObject);
            }
            else if (_isLowHealth && !isLowHealth)
            {
                _isLowHealth = false;
                _combat.Config.PlayerLowHealthSfxEvent.Stop(Container.GameObject);
            }
        }

        /// <summary>
        /// While aiming, the configured attack event triggers a ranged attack instead of the base
        /// attack handling.
        /// </summary>
        protected override void AttackEventPublishedHandler(string p_animEvent)
        {
            if (_isAiming && p_animEvent == _combat.Config.AttackAnimEvent.Name)
                AimAttack();
            else
                base.AttackEventPublishedHandler(p_animEvent);
        }

        /// <summary>
        /// Items that are not ToolItems are ignored, and only the hand and quiver slots are
        /// tracked.
        /// </summary>
        private void OnEquipHandler(EquipmentSlot p_slot)
        {
            var tool = p_slot.ItemStack.Item as ToolItem;
            if (tool == null)
                return;
            if (p_slot.Definition == _equipmentManager.HandSlotDefinition)
            {
                _currentMainHandEqStack = p_slot;
                _currentMainHandTool = tool;
                if (!tool.CanAim)
                    return;
                switch (_currentMainHandTool.AimType)
                {
                    case AimType.Throw:
                        // A throwable's collider in the hand is turned off so it does not collide
                        // while held.
                        var throwableCol = _currentMainHandEqStack.GO.transform.GetComponent<Collider>();
                        throwableCol.enabled = false;
                        break;
                    case AimType.Shoot:
                        // Make Ammunition Present by default for Shootables
                        ToggleAmmunition(true);
                        break;
                }
            }
            else if (p_slot.Definition == _equipmentManager.QuiverSlotDefinition)
            {
                _currentAmmunitionEqStack = p_slot;
                // The quiver's ammunition is moved to the weapon-holder layer.
                _currentAmmunitionEqStack.GO.layer = (int)LayerId.WeaponHolder;
                // Hide Ammunition if Equipped Tool is not a Shootable
                if (_currentMainHandEqStack == null || _currentMainHandTool.AimType != AimType.Shoot)
                {
                    ToggleAmmunition(false);
                }
                else
                {
                    // With a shootable already in hand, equipping ammunition shows the tools in
                    // hand through the equipment manager.
                    _equipmentManager.ToggleToolsInHands(true, true);

                    if (_isSwitchingAmmunition)
                    {
                        _isFirstFrame = true;
                    }
                }
            }
        }

        /// <summary>
        /// Unequipping the hand tool clears and stops all animations, restores composite movement
        /// and drops all aim flags, ending any aim in progress.
        /// </summary>
        private void OnUnequippedHandler(EquipmentSlot p_slot, Item p_item)
        {
            if (p_slot.Definition == _equipmentManager.HandSlotDefinition)
            {
                _currentMainHandEqStack = null;
                _currentMainHandTool = null;
                // Remove the Ammunition mesh if existing
                ToggleAmmunition(false);
                // Reset Playing Animations
                _animatorManager.Clear();
                _animatorManager.Stop();
                _movementManager.DisableComposite = false;
                ResetFlags();
            }
            else if (p_slot.Definition == _equipmentManager.QuiverSlotDefinition)
            {
                _currentAmmunitionEqStack = null;
                // Reset Playing Animations
                _animatorManager.Clear();
                _animatorManager.Stop();
            }
        }

        /// <summary>
        /// Only the show case is handled: ammunition is shown with a shootable in hand, hidden
        /// otherwise, and hiding tools leaves it as it is.
        /// </summary>
        private void ToggledItemsInHandHandler(bool p_show)
        {
            if (p_show)
            {
                var isShootable = _currentMainHandEqStack != null && _currentMainHandTool.AimType == AimType.Shoot;
                ToggleAmmunition(isShootable);
            }
        }

        private bool IsEquippingAimingTool()
        {
            return _currentMainHandTool != null && _currentMainHandTool.CanAim;
        }

        private bool HasAmmunition()
        {
            return _currentAmmunitionEqStack != null && _currentAmmunitionEqStack.ItemStack.Amount > 0;
        }

        /// <summary>
        /// Removes one unit of the quiver's item from the inventory and returns the inventory's
        /// result, or false when the quiver is empty or unset.
        /// </summary>
        private bool RemoveAmmunition()
        {
            if (_currentAmmunitionEqStack != null && _currentAmmunitionEqStack.ItemStack.Amount > 0)
            {
                var item = _currentAmmunitionEqStack.ItemStack.Item as ToolItem;
                return _inventoryManager.Remove(item, 1);
            }

            return false;
        }

        private void ToggleAmmunition(bool p_activate)
        {
            if (_currentAmmunitionEqStack != null)
                _currentAmmunitionEqStack.GO.SetActive(p_activate);
        }

        private void ReloadAmmunition()
        {
            ToggleAmmunition(true);
        }

        /// <summary>
        /// Interaction is blocked during every aim phase and during reload; with a shootable in
        /// hand it is allowed only while an interactable is selected.
        /// </summary>
        private bool CanInteract()
        {
            if (_isStartingAiming || _isCancelingAiming || _isAiming || _isReloading)
                return false;
            if (_currentMainHandTool != null && _currentMainHandTool.AimType == AimType.Shoot)
            {
                if (_interactionManager.SelectedInteractable != null)
                    return true;
                if (_isAiming)
                    return true;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks run in order: an aiming tool, ammunition for shootables, not sprinting, then the
        /// subscribers of CanAimDelegate through InvokeAllMembers.
        /// </summary>
        private bool CanAim()
        {
            if (!IsEquippingAimingTool())
                return false;
            if (_currentMainHandTool.AimType == AimType.Shoot && !HasAmmunition())
                return false;
            if (_movementManager.Speed == MoveSpeed.Sprint)
                return false;
            return CanAimDelegate.InvokeAllMembers();
        }

        /// <summary>
        /// Shifts the animator object 0.11 along local X and turns it by -2.8 degrees, and the next
        /// call applies the opposite, so two calls return it to where it started.
        /// </summary>
        public void ToggleAlternativeBowArms()
        {
            var animator = Container
                .GetElement<AnimatorObjectManager>(true)
                .Animator
                .gameObject;
            _alternativeArmsMode = !_alternativeArmsMode;
            if (_alternativeArmsMode)
            {
                animator.transform.localPosition += new Vector3(0.11f, 0, 0);
                animator.transform.Rotate(0, -2.8f, 0);
            }
            else
            {
                animator.transform.localPosition += new Vector3(-0.11f, 0, 0);
                animator.transform.Rotate(0, 2.8f, 0);
            }
        }
    }
}
