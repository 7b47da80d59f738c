/*
 * Takes the player from normal play into death or unconsciousness and back to control.
 * ProcessStatus is reached from DeathHandler, or from TickElement when the status is None and
 * OnGetWastedStatus reports true. It first closes panels and ends placing and dialogue, then waits
 * out the first busy state it finds, such as aiming, a held tool, a carried large resource, a
 * ritual, a workstation, an interaction or a running animation. Most of these waits resume in
 * WaitForMovementBeforeStart, which freezes the player, levels the camera and plays the death
 * animation. Death ends by dropping items into a pouch; unconsciousness runs a coroutine stepped
 * by hand in TickElement and ends with the wake-up animation, and both paths set _currentStatus
 * back to None.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Animator.Logic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Input.Logic;
using ElleLia.Core.Locomotion.Logic;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Core.UI.Logic;
using ElleLia.Core.UI.Presentation;
using ElleLia.Helpers;
using ElleLia.Services.Input.Logic;
using ElleLia.Utility;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Compass.Logic;
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Gods.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Inventory.Pouches.Logic;
using ElleLia.VF.LargeResources.Logic;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Production.Data;
using ElleLia.VF.Production.Logic;
using ElleLia.VF.Settlement.Data;
using ElleLia.VF.Settlement.Logic;
using ElleLia.VF.UI.Presentation;
using ElleLia.VF.Visualization.Data;
using ElleLia.VF.Visualization.Logic;
using DG.Tweening;
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
	public class TargetPlayerManager : TargetObjectManager
	{
		/// <summary>
		/// Polled on every tick while the status is None; a true result starts the unconscious
		/// sequence.
		/// </summary>
		public event Func<bool> OnGetWastedStatus;
		/// <summary>
		/// Raised at the end of the wake-up animation, after control is restored and the status is
		/// back to None.
		/// </summary>
		public event Action OnWakeUp;
		
		private readonly PlayerTargetConfigSO _config;
		private readonly IInputSceneManager _inputSceneManager;
		private readonly IPostProcessingSceneManager _postProcessingManager;
		private readonly IUiSceneManager _uiSceneManager;
		private readonly IRitualsSceneManager _ritualsSceneManager;
		private readonly IDialoguesSceneManager _dialoguesSceneManager;
		private readonly IPouchesSceneManager _pouchesManager;
		private readonly IDateTimeSceneManager _dateTimeManager;
		private IInteractionPlayerManager _playerInteractionManager;
		private IMovementPlayerManager _playerMovementManager;
		private IAnimatorObjectManager _playerAnimatorManager;
		private IStatisticsObjectManager _playerStatisticsManager;
		private IWorkStationUserPlayerManager _playerWorkstationUserManager;
		private LargeResourcePlayerManager _playerLargeResourceManager;
		private IAttackerPlayer _playerAttacker;
		private IEquipmentPlayerManager _eqPlayerManager;
		private IProductionObjectManager _playerProductionManager;
		private IConstructionPlayerManager _playerConstructionManager;
		private IInventoryObjectManager _playerInventoryManager;
		/// <summary>
		/// Store and Reparent are called in array order when the death pose starts;
		/// RestorePlayerCameraState undoes them in reverse order.
		/// </summary>
		private TransformReparent[] _cameraTransformReparents;
		/// <summary>
		/// Parent of the Cinemachine virtual camera; its pitch is tweened to zero before the death
		/// animation plays.
		/// </summary>
		private Transform _cameraHolder;
		private Transform _deathCameraPos;
		/// <summary>
		/// None means no sequence is running. Unconscious or Dead decides what
		/// PlayAnimationAndPostProcess does once the death animation ends.
		/// </summary>
		private CurrentStatus _currentStatus;
		/// <summary>
		/// Enumerators stepped by TickElement rather than by Unity's coroutine runner. Only the top
		/// one advances, and a nested enumerator it yields runs to its end before its parent
		/// resumes.
		/// </summary>
		private readonly Stack<IEnumerator> _waitForCoroutine;
		/// <summary>
		/// Kept so RitualAnimationEnd can unsubscribe from the same altar it subscribed to.
		/// </summary>
		private IAltarObjectManager _waitingForAltarAnimation;

		/// <summary>
		/// Passes false and two nulls to the base. Only scene managers and the reparent components
		/// are resolved here; the player's own elements are fetched in InitializeElement.
		/// </summary>
		public TargetPlayerManager(IObjectContainer p_container, PlayerTargetConfigSO p_config, TargetLimbTrigger[] p_limbs,
			Transform p_deathCameraPosTransform)
			: base(p_container, p_config, p_limbs, false, null, null)
		{
			_config = p_config;
			_deathCameraPos = p_deathCameraPosTransform;
			_waitForCoroutine = new Stack<IEnumerator>();
			_inputSceneManager = Container.Scene.GetElement<IInputSceneManager>();
			_postProcessingManager = Container.Scene.GetElement<IPostProcessingSceneManager>();
			_uiSceneManager = Container.Scene.GetElement<IUiSceneManager>();
			_ritualsSceneManager = Container.Scene.GetElement<IRitualsSceneManager>();
			_dialoguesSceneManager = Container.Scene.GetElement<IDialoguesSceneManager>();
			_pouchesManager = Container.Scene.GetElement<IPouchesSceneManager>();
			_dateTimeManager = Container.Scene.GetElement<IDateTimeSceneManager>();
			_cameraTransformReparents = Container.GameObject.GetComponents<TransformReparent>();
		}

		public override void InitializeElement()
		{
			base.InitializeElement();
			// Expects a CinemachineVirtualCamera among the container's children and takes the
			// camera's parent transform as the holder.
			_cameraHolder = Container.GameObject.GetComponentInChildren<Cinemachine.CinemachineVirtualCamera>().transform.parent;
			_playerInteractionManager = Container.GetElement<IInteractionPlayerManager>();
			_playerMovementManager = Container.GetElement<IMovementPlayerManager>();
			_playerStatisticsManager = Container.GetElement<IStatisticsObjectManager>();
			_playerAnimatorManager = Container.GetElement<IAnimatorObjectManager>();
			_playerWorkstationUserManager = Container.GetElement<IWorkStationUserPlayerManager>();
			_playerLargeResourceManager = Container.GetElement<LargeResourcePlayerManager>();
			_playerAttacker = Container.GetElement<IAttackerPlayer>();
			_eqPlayerManager = Container.GetElement<IEquipmentPlayerManager>();
			_playerProductionManager = Container.GetElement<IProductionObjectManager>();
			_playerConstructionManager = Container.GetElement<IConstructionPlayerManager>();
			_playerInventoryManager = Container.GetElement<IInventoryObjectManager>();

			// Once _isDead is set, aiming and leaning are refused through these delegates.
			_playerAttacker.CanAimDelegate += IsPlayerAlive;
			_playerMovementManager.CanLean += IsPlayerAlive;
			// Fall damage goes through the normal Hit path, so a fatal fall reaches DeathHandler
			// like any other hit.
			_playerMovementManager.OnFall += HandleFall;
			_currentStatus = CurrentStatus.None;
		}

		public override void TickElement()
		{
			// The wasted query runs only while no sequence is underway, so a death or collapse
			// already in progress is never restarted.
			if (_currentStatus == CurrentStatus.None)
			{
				// With several subscribers, only the last handler's result is returned.
				if (OnGetWastedStatus?.Invoke() == true)
				{
					_currentStatus = CurrentStatus.Unconscious;
					ProcessStatus();
					// Skips coroutine stepping and the base tick for the frame in which the
					// collapse starts.
					return;
				}
			}
			
			if (_waitForCoroutine.Count > 0)
			{
				IEnumerator enumerator = _waitForCoroutine.Peek();
				// A finished enumerator is popped and the tick ends there, so its parent resumes
				// on the next tick. For example, the three-second wait keeps returning true from
				// MoveNext until three real seconds have passed, then it is popped and the fade-in
				// step follows one tick later.
				if (!enumerator.MoveNext())
				{
					_waitForCoroutine.Pop();
					return;
				}
				// A yielded IEnumerator, such as WaitForSecondsRealtime, is pushed and waited on
				// until it ends; other values, such as WaitForEndOfFrame, only cost the one tick in
				// which they were yielded.
				if (enumerator.Current is IEnumerator waitCoroutine)
				{
					_waitForCoroutine.Push(waitCoroutine);
				}
			}

			// Runs whenever the checks above did not return, including while an enumerator is
			// being waited on.
			base.TickElement();
		}

		protected override void DeathHandler()
		{
			// Keeps a second lethal hit from playing the sound again and restarting the sequence.
			if (_isDead) { return; }
			_sceneManager.Config.CharacterDeathSfxEvent?.Post(Container.GameObject);
			_isDead = true;
			_currentStatus = CurrentStatus.Dead;
			ProcessStatus();
		}

		/// <summary>
		/// Brings the player back at the respawn waypoint with cleared statistics, no
		/// post-processing and a restored camera. It leaves _currentStatus alone because
		/// DeathAnimationEndHandler has already set it to None.
		/// </summary>
		public void Respawn()
		{
			_isDead = false;
			ResetStatistics();
			_inputSceneManager.EnableInput();
			_playerStatisticsManager.TogglePause(false);
			_playerMovementManager.ToggleFreeze(false);
			_playerMovementManager.CharacterController.enabled = true;
			_playerMovementManager.AdjustFootPosition(_config.RespawnWaypoint.CacheWorldPosition);
			RemovePostProcess();
			RestorePlayerCameraState();
			_playerAnimatorManager.Animator.enabled = true;
			_playerAnimatorManager.Play(_config.IdleHandAnimation);
			HealthPoints.OnValueUpdate += HealthUpdateHandler;
		}

		/// <summary>
		/// Gives control back without moving the player or resetting statistics.
		/// FallingUnconsciousProcess has already removed the post-processing by this point.
		/// </summary>
		public void WakeUp()
		{
			_inputSceneManager.EnableInput();
			_playerStatisticsManager.TogglePause(false);
			_playerMovementManager.ToggleFreeze(false);
			_playerMovementManager.CharacterController.enabled = true;
			RestorePlayerCameraState();
			_playerAnimatorManager.Animator.enabled = true;
			_playerAnimatorManager.Play(_config.IdleHandAnimation);
		}

		/// <summary>
		/// Every configured statistic loses all its modifiers, and each exhaustible statistic is
		/// set back to its InitialValue, so one drained to 0 is refilled.
		/// </summary>
		private void ResetStatistics()
		{
			foreach (var statisticData in _playerStatisticsManager.Config.StatisticsData)
			{
				_playerStatisticsManager.GetStatistic(statisticData.StatisticID).RemoveAllModifiers();
			}
			
			foreach(var exhaustibleData in _playerStatisticsManager.Config.ExhaustibleStatisticsData)
			{
				var exhaustibleStatistic = _playerStatisticsManager.GetExhaustibleStatistic(exhaustibleData.StatisticID);
				exhaustibleStatistic.SetValue(exhaustibleStatistic.InitialValue);
			}
		}

		private void PublishOnWakeUp()
		{
			OnWakeUp?.Invoke();
		}

		private void HandleFall(float p_damage)
		{
			// Float fall damage is rounded to whole hit points, so 13.6 becomes 14.
			Hit(new HitArgs(Container, Mathf.RoundToInt(p_damage)), true);
		}

		private bool IsPlayerAlive()
		{
			return !_isDead;
		}

		/// <summary>
		/// Resets the holder's position and rotation, then sets the movement manager's X and Y
		/// rotation to the body's current Euler angles before the reparents are undone.
		/// </summary>
		private void RestorePlayerCameraState()
		{
			ICameraSceneManager cameraManager = Container.Scene.GetElement<ICameraSceneManager>();
			cameraManager.ResetCameraHolderPosition();
			cameraManager.ResetCameraHolderRotation();
			_playerMovementManager.OverrideRotationX(Container.GameObject.transform.eulerAngles.x);
			_playerMovementManager.OverrideRotationY(Container.GameObject.transform.eulerAngles.y);
			// Reversed so the reparents are undone last-in, first-out against the loop in
			// PlayAnimationAndPostProcess.
			foreach(var transformReparent in _cameraTransformReparents.Reverse<TransformReparent>())
			{
				transformReparent.Reparent();
				transformReparent.Restore();
			}
		}
		
		/// <summary>
		/// Unlike Respawn, this drops carried resources and ends the current interaction first. It
		/// does not reset statistics, post-processing, the camera, _isDead or the health
		/// subscription.
		/// </summary>
		public void InstantRespawnPlayer()
		{
			_playerLargeResourceManager.DropAllResources();
			if (_playerInteractionManager.CurrentInteraction != null)
			{
				_playerInteractionManager.CurrentInteraction.FinishInteraction();
			}
			_inputSceneManager.EnableInput();
			_playerStatisticsManager.TogglePause(false);
			_playerMovementManager.ToggleFreeze(false);
			_playerMovementManager.CharacterController.enabled = true;
			_playerMovementManager.AdjustFootPosition(_config.RespawnWaypoint.CacheWorldPosition);
			_playerAnimatorManager.Animator.enabled = true;
			_playerAnimatorManager.Play(_config.IdleHandAnimation);
		}
		
		/// <summary>
		/// Both effects run for 0.25 s linearly at intensity 0.5. They are published with this
		/// object as owner so RemovePostProcess can take back exactly these two.
		/// </summary>
		private void SetupPostProcessing()
		{
			VignetteParams vignetteParams = new VignetteParams
			{
				Override = false,
				Color = Color.black,
				Ease = Ease.Linear,
				Duration = .25f,
				Intensity = .5f,
				Publisher = this
			};
			ChromaticAberrationParams chromaticAberrationParams = new ChromaticAberrationParams
			{
				Override = false,
				Ease = Ease.Linear,
				Duration = .25f,
				Intensity = .5f,
				Publisher = this
			};
			
			_postProcessingManager.SetOrEnqueueVignette(vignetteParams);
			_postProcessingManager.SetOrEnqueueChromaticAberration(chromaticAberrationParams);
		}
		
		private void RemovePostProcess()
		{
			_postProcessingManager.ResetOrDequeueVignette(this);
			_postProcessingManager.ResetOrDequeueChromaticAberration(this);
		}

		private void ProcessStatus()
		{
			// These cleanup steps always run before any waiting branch below.
			_uiSceneManager.DisableAllCorePanels(.25f);
			PanelController.SetCursorAvailability(false);
			_playerConstructionManager.ExitPlacingMode();
			if (_dialoguesSceneManager.IsAnyDialogueActive())
			{
				_dialoguesSceneManager.StopDialogue();
			}

			// The first matching check wins. Each waiting branch returns and resumes through a
			// callback that leads to WaitForMovementBeforeStart.
			if (_playerAttacker.IsStartingAiming)
			{
				// A null animation name matches the next animation end, whatever its name.
				// FinishedStartAiming then cancels the aim.
				WaitForAnimationEnd(_playerAnimatorManager, _playerAnimatorManager.CurrentAnimation?.ElementName, FinishedStartAiming);
				return;
			}
			if (_playerAttacker.IsAiming)
			{
				// The aim is cancelled at once, the current animation is allowed to finish, and
				// then WaitForUnequip is pushed onto the stack.
				_playerAttacker.DisableAim(0f);
				WaitForAnimationEnd(_playerAnimatorManager, _playerAnimatorManager.CurrentAnimation?.ElementName,
					() => { _waitForCoroutine.Push(WaitForUnequip()); });
				return;
			}
			if (_playerAttacker.IsEquippedTool)
			{
				_waitForCoroutine.Push(WaitForUnequip());
				return;
			}
			// This branch does not return. After unequipping, the checks below still run.
			if (_playerProductionManager.IsPliersEquipped())
			{
				if (_playerProductionManager.IsIngotEquipped())
				{
					// The ingot is reset and unequipped before the pliers that hold it.
					BarItem equippedIngot = _playerProductionManager.GetEquippedIngot();
					equippedIngot.Reset();
					_eqPlayerManager.UnEquipWithAnimation(equippedIngot);
				}
				_eqPlayerManager.UnEquipWithAnimation(_playerProductionManager.GetEquippedPliers());
			}
			if (_playerLargeResourceManager.IsCarrying)
			{
				WaitForDropLargeResourceBeforeStart();
				return;
			}
			// Only the first altar that is still animating is waited on.
			foreach (var altar in _ritualsSceneManager.AltarObjectManagers)
			{
				if (altar.IsPlayingAnimation)
				{
					WaitForRitualBeforeStart(altar);
					return;
				}
			}
			if (_playerWorkstationUserManager.StageContainer != null)
			{
				WaitForExitWorkstation();
				return;
			}
			if (_playerInteractionManager.CurrentInteraction != null)
			{
				WaitForInteractionBeforeStart();
				return;
			}
			// With no busy state left, a running animation is still allowed to end before the
			// freeze.
			if (_playerAnimatorManager.CurrentAnimation != null)
			{
				WaitForAnimationEnd(_playerAnimatorManager, _playerAnimatorManager.CurrentAnimation.ElementName, WaitForMovementBeforeStart);
				return;
			}
			
			WaitForMovementBeforeStart();
		}

		/// <summary>
		/// Disabling the animator holds the final death pose. The player stays frozen with input
		/// off until Respawn or InstantRespawnPlayer is called.
		/// </summary>
		private void DeathAnimationEndHandler()
		{
			_playerAnimatorManager.Animator.StopPlayback();
			_playerAnimatorManager.Animator.enabled = false;
			PublishOnDeath();
			CreatePouchWithItems();
			
			_currentStatus = CurrentStatus.None;
		}

		/// <summary>
		/// Stepped through _waitForCoroutine. If the fade routine is an IEnumerator it is pushed
		/// and run to its end before the time lapse starts.
		/// </summary>
		private IEnumerator FallingUnconsciousProcess()
		{
			yield return _uiSceneManager
				.GetPanel<HUDPanelController>(PanelController.PauseMenuPanelId)
				.FadeOutRoutine(2f);
			_dateTimeManager.TimeLapse(0, _config.UnconsciousnessTimeInHours, 0);
			RemovePostProcess();
			// Playing the wake-up animation for one frame and then disabling the animator leaves
			// the body stopped at that animation while the screen is dark.
			_playerAnimatorManager.Animator.enabled = true;
			_playerAnimatorManager.Play(_config.WakeUpAnimation);
			yield return new WaitForEndOfFrame(); // Animator needs a frame to change to another animation
			_playerAnimatorManager.Animator.StopPlayback();
			_playerAnimatorManager.Animator.enabled = false;
			// WaitForSecondsRealtime is an IEnumerator, so the manual stepping in TickElement waits
			// the three seconds.
			yield return new WaitForSecondsRealtime(3);
			yield return _uiSceneManager
				.GetPanel<HUDPanelController>(PanelController.PauseMenuPanelId)
				.FadeInRoutine(2f);
			_playerAnimatorManager.Animator.enabled = true;
			_playerAnimatorManager.Play(_config.WakeUpAnimation);
			// This only registers a handler. The coroutine then ends and is popped, and
			// WakeUpAnimationEndHandler finishes the sequence.
			WaitForAnimationEnd(_playerAnimatorManager, _config.WakeUpAnimation.ElementName, WakeUpAnimationEndHandler);
		}

		private void WakeUpAnimationEndHandler()
		{
			WakeUp();
			_currentStatus = CurrentStatus.None;
			PublishOnWakeUp();
		}

		/// <summary>
		/// While a pickup animation is still running, the drop waits for it. Removing the handler
		/// before adding it keeps it from being registered twice.
		/// </summary>
		private void WaitForDropLargeResourceBeforeStart()
		{
			if (_playerLargeResourceManager.IsTaking)
			{
				_playerLargeResourceManager.OnTakingAnimationEnd -= TakingLargeResourcesEndHandler;
				_playerLargeResourceManager.OnTakingAnimationEnd += TakingLargeResourcesEndHandler;
				return;
			}
			
			_playerLargeResourceManager.DropAllResources();
			WaitForMovementBeforeStart();
		}

		private void TakingLargeResourcesEndHandler()
		{
			_playerLargeResourceManager.OnTakingAnimationEnd -= TakingLargeResourcesEndHandler;
			_playerLargeResourceManager.DropAllResources();
			WaitForMovementBeforeStart();
		}

		private void WaitForRitualBeforeStart(IAltarObjectManager p_altar)
		{
			_waitingForAltarAnimation = p_altar;
			_waitingForAltarAnimation.OnRitualAnimationEnd -= RitualAnimationEnd;
			_waitingForAltarAnimation.OnRitualAnimationEnd += RitualAnimationEnd;
		}

		/// <summary>
		/// After the ritual, control goes through WaitForInteractionBeforeStart so the ritual
		/// interaction is ended too.
		/// </summary>
		private void RitualAnimationEnd()
		{
			_waitingForAltarAnimation.OnRitualAnimationEnd -= RitualAnimationEnd;
			WaitForInteractionBeforeStart();
		}

		/// <summary>
		/// Picks a path from the stage's current animation. If the finish animation is already
		/// playing, it waits and continues. A loop animation is finished at once. Start or action
		/// animations are allowed to end before finishing. Anything else is finished at once.
		/// </summary>
		private void WaitForExitWorkstation()
		{
			IAnimatorObjectManager animatorManager = _playerWorkstationUserManager.StageAnimatorManager;
			WorkStationStageConfigSO stageConfig = _playerWorkstationUserManager.Stage.Config;
			if (stageConfig.AnimationFinish != null && animatorManager.CurrentAnimation == stageConfig.AnimationFinish)
			{
				WaitForAnimationEnd(animatorManager, stageConfig.AnimationFinish.ElementName, WaitForMovementBeforeStart);
				return;
			}
			if (animatorManager.CurrentAnimation == stageConfig.AnimationLoop)
			{
				FinishWorkstationInteraction();
				return;
			}
			if (animatorManager.CurrentAnimation == stageConfig.AnimationStart ||
				animatorManager.CurrentAnimation == stageConfig.AnimationAction)
			{
				WaitForAnimationEnd(animatorManager, animatorManager.CurrentAnimation?.ElementName, FinishWorkstationInteraction);
				return;
			}
			
			FinishWorkstationInteraction();
		}

		/// <summary>
		/// After FinishInteraction, waits for the stage's finish animation on the stage animator
		/// when one is configured; otherwise it goes straight to the movement checks.
		/// </summary>
		private void FinishWorkstationInteraction()
		{
			IAnimatorObjectManager animatorManager = _playerWorkstationUserManager.StageAnimatorManager;
			WorkStationStageConfigSO stageConfig = _playerWorkstationUserManager.Stage.Config;
			
			if (_playerInteractionManager.CurrentInteraction != null)
			{
				_playerInteractionManager.CurrentInteraction.FinishInteraction();
			}
			
			if (stageConfig.AnimationFinish != null)
			{
				WaitForAnimationEnd(animatorManager, stageConfig.AnimationFinish.ElementName, WaitForMovementBeforeStart);
				return;
			}
			
			WaitForMovementBeforeStart();
		}

		private void WaitForInteractionBeforeStart()
		{
			_playerInteractionManager.CurrentInteraction?.FinishInteraction();
			if (_playerAnimatorManager.CurrentAnimation != null)
			{
				WaitForAnimationEnd(_playerAnimatorManager, _playerAnimatorManager.CurrentAnimation.ElementName, WaitForMovementBeforeStart);
				return;
			}
			
			WaitForMovementBeforeStart();
		}

		/// <summary>
		/// Same path as the IsAiming branch in ProcessStatus, taken after the start-aim animation
		/// has ended.
		/// </summary>
		private void FinishedStartAiming()
		{
			_playerAttacker.DisableAim(0f);
			WaitForAnimationEnd(_playerAnimatorManager, _playerAnimatorManager.CurrentAnimation?.ElementName, () => { _waitForCoroutine.Push(WaitForUnequip()); });
		}

		private IEnumerator WaitForUnequip()
		{
			// A short real-time pause before the item in the hand slot is unequipped with its
			// animation. Its deselect end then leads to the movement checks.
			yield return new WaitForSecondsRealtime(.12f);
			_eqPlayerManager.UnEquipWithAnimation(_eqPlayerManager.GetHandSlot().ItemStack);
			_eqPlayerManager.OnDeselectAnimEnd += DeselectAnimEndHandler;
		}

		private void DeselectAnimEndHandler(ItemStack p_stack)
		{
			_eqPlayerManager.OnDeselectAnimEnd -= DeselectAnimEndHandler;
			WaitForMovementBeforeStart();
		}

		/// <summary>
		/// Both handlers unsubscribe and call this method again, so both conditions are checked
		/// once more. A player leaning in mid-air first waits for the lean to reach zero, then for
		/// grounding, and only then is frozen.
		/// </summary>
		private void WaitForMovementBeforeStart()
		{
			if (_playerMovementManager.IsLeanOut)
			{
				_playerMovementManager.OnLeanZeroed += MovementZeroedLeanHandler;
				return;
			}
			
			if (!_playerMovementManager.IsGrounded)
			{
				_playerMovementManager.OnGrounded += MovementGroundedHandler;
				return;
			}
			
			_playerMovementManager.ToggleFreeze(true);
			_playerMovementManager.CharacterController.enabled = false;
			DisableInputAndRotate();
		}

		private void MovementZeroedLeanHandler()
		{
			_playerMovementManager.OnLeanZeroed -= MovementZeroedLeanHandler;
			WaitForMovementBeforeStart();
		}

		private void MovementGroundedHandler()
		{
			_playerMovementManager.OnGrounded -= MovementGroundedHandler;
			WaitForMovementBeforeStart();
		}

		private void DisableInputAndRotate()
		{
			_playerMovementManager.OnLeanZeroed -= DisableInputAndRotate;
			_inputSceneManager.DisableInput();
			_playerStatisticsManager.TogglePause(true);
			_playerMovementManager.DisableCrouch();
			_playerMovementManager.Reset();
			// Only the pitch is zeroed; yaw and roll are kept. The post-processing and death
			// animation start after the 0.25 s OutSine tween completes.
			Vector3 target = _cameraHolder.localEulerAngles;
			target.x = 0;
			_cameraHolder.DOLocalRotate(target, .25f).SetEase(Ease.OutSine).OnComplete(PlayAnimationAndPostProcess);
		}

		private void PlayAnimationAndPostProcess()
		{
			SetupPostProcessing();
			// Store is called before Reparent so RestorePlayerCameraState can put each transform
			// back.
			foreach (var transformReparent in _cameraTransformReparents)
			{
				transformReparent.Store();
				transformReparent.Reparent();
			}

			Debug.DrawRay(_deathCameraPos.position + Vector3.up * 2, Vector3.down * 10, Color.blue, 10);
			// The ray starts 2 units above the death camera point and reaches 8 below it. If the
			// point is at y 5 and the ground is hit at y 4.6, distance is -0.4, and the player's
			// local Y is tweened to its current world Y minus 0.4.
			if (Physics.Raycast(_deathCameraPos.position + Vector3.up * 2, Vector3.down, out var hit, 10, _config.LayerMask))
			{
				Debug.DrawLine(_deathCameraPos.position, hit.point, Color.green, 10);
				float distance = hit.point.y - _deathCameraPos.position.y;
				if (!Mathf.Approximately(distance, 0))
				{
					Container.GameObject.transform.DOLocalMoveY(Container.GameObject.transform.position.y + distance, .25f);
				}
			}
			
			_playerAnimatorManager.Play(_config.DeathAnimation);
			// Unconsciousness keeps the body down and pushes the recovery coroutine; death goes to
			// DeathAnimationEndHandler instead.
			if (_currentStatus == CurrentStatus.Unconscious)
			{
				WaitForAnimationEnd(_playerAnimatorManager, _config.DeathAnimation.ElementName, () =>
				{
					_playerAnimatorManager.Animator.enabled = false;
                    _waitForCoroutine.Push(FallingUnconsciousProcess());
				});
				return;
			}
			
			WaitForAnimationEnd(_playerAnimatorManager, _config.DeathAnimation.ElementName, DeathAnimationEndHandler);
		}

		/// <summary>
		/// Each call adds its own handler, which removes itself on the first matching end. A null
		/// or empty name matches the next animation end of any name.
		/// </summary>
		private void WaitForAnimationEnd(IAnimatorObjectManager p_animator, string p_animation, Action p_callback)
		{
			Debug.Log($"Current status is waiting for \"{p_animation}\" animation");

			p_animator.OnAnimationEnded += OnEnd;
			return;
			
			void OnEnd(string p_animationName)
			{
				if (string.IsNullOrEmpty(p_animation) || p_animationName == p_animation)
				{
					p_animator.OnAnimationEnded -= OnEnd;
					p_callback.Invoke();
				}
			}
		}
		
		private void CreatePouchWithItems()
		{
			// Items that are bounded stay with the player. Everything else goes into the pouch
			// and is removed from the inventory.
			var stacks = _playerInventoryManager.GetAllStacksWithoutBounded().ToArray();
			// ToArray fixes the list of stacks before removal, so the loop does not enumerate the
			// inventory it is changing.
			var pouch = _pouchesManager.CreatePouch(stacks, true);
			foreach (var stack in stacks)
			{
				_playerInventoryManager.Remove(stack.Item, stack.Amount);
			}

			// The pouch is expected to have a NavigationObject child, which is switched on and set
			// up from the death pouch navigation definition.
			NavigationObject navigationObject = pouch.Container.GameObject.GetComponentInChildren<NavigationObject>();
			navigationObject.Enabled = true;
			navigationObject.SetupFromDefinition(_config.DeathPouchNavigationDefinition);
		}
	}
}
