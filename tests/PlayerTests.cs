/*
 * Exercises the player's health, death, collapse and respawn flow and the death and unstuck
 * panels. Each test builds a fresh Scene, acts on it and runs PlayerLoop for set times. Death
 * comes from a lethal hit, and many tests check that freezing waits for an ongoing action (aim,
 * resource taking, ritual, workstation, lean and jump) to end first. The Log helper records
 * animation starts and death and wake-up events in one list so their order can be asserted. Posted
 * counts audio events still playing on an object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Animator.Logic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Core.UI.Logic;
using ElleLia.Core.UI.Presentation;
using ElleLia.Services.Input.Logic;
using ElleLia.Services.Logic;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Combat.Example;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Combat.Presentation;
using ElleLia.VF.Compass.Logic;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Gods.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Inventory.Pouches.Logic;
using ElleLia.VF.LargeResources.Logic;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Settlement.Data;
using ElleLia.VF.Settlement.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.UI.Presentation;
using ElleLia.VF.Visualization.Logic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Event = AK.Wwise.Event;

namespace ElleLia.VF.Combat.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// Hits the player with 100 damage in HitArgs built on the dummy's container; 100 is the
        /// full health a respawn restores, so the hit is lethal.
        /// </summary>
        private static void Kill(Scene p_scene) => p_scene.OnPlayer<TargetPlayerManager>().Hit(new HitArgs(p_scene.DummyContainer, 100));

        private static bool Frozen(Scene p_scene) => p_scene.OnPlayer<MovementPlayerManager>().IsFrozen;

        /// <summary>
        /// Uses the CombatAim action's enabled flag to tell whether gameplay input is on.
        /// </summary>
        private static bool InputOn(Scene p_scene) => p_scene.Get<InputSceneManager>().GameplayInputLayout.CombatAim.Action.enabled;

        /// <summary>
        /// Counts events of that name still playing on the object, so a stopped event no longer
        /// counts.
        /// </summary>
        private static int Posted(GameObject p_on, string p_name) => Event.PlayingOn(p_on).Count(p_event => p_event.Name == p_name);

        /// <summary>
        /// Finds the child button by name and invokes its onClick listeners directly, as a click
        /// would.
        /// </summary>
        private static void Click(GameObject p_panel, string p_button) => p_panel.transform.Find(p_button).GetComponent<Button>().onClick.Invoke();

        /// <summary>
        /// Call before acting: animation names and the OnDeath and OnWakeUp events land in one list
        /// in the order they fire.
        /// </summary>
        private static List<string> Log(Scene p_scene)
        {
            var log = new List<string>();
            var player = p_scene.OnPlayer<TargetPlayerManager>();
            p_scene.OnPlayer<IAnimatorObjectManager>().OnAnimationStarted += log.Add;
            player.OnDeath += () => log.Add("OnDeath");
            player.OnWakeUp += () => log.Add("OnWakeUp");
            return log;
        }

        private static void Unstuck(Scene p_scene)
        {
            p_scene.Get<UiSceneManager>().GetPanel<UnstuckUIController>(Scene.UNSTUCK_PANEL_ID).ShowHidePanel(true);
            Click(p_scene.UnstuckPanel, "Button");
        }

        [Fact]
        public void HealthChange_LowHealthPostedOnlyOnCrossingAndStoppedAbove()
        {
            var scene = new Scene().Start();
            var health = scene.Health(scene.PlayerContainer);

            // Dropping to 15 and then to 10 posts Low_Health once, not once per change. Rising to
            // 21 stops it, and falling back to 20 posts it again, so 20 already counts as low.
            health.SetValue(15);
            health.SetValue(10);
            Assert.Equal(1, Posted(scene.Player, "Low_Health"));
            health.SetValue(21);
            Assert.Equal(0, Posted(scene.Player, "Low_Health"));
            health.SetValue(20);
            Assert.Equal(1, Posted(scene.Player, "Low_Health"));
        }

        [Fact]
        public void Hit_KillingThePlayer_FreezesPlaysDeathThenDropsAPouch()
        {
            var scene = new Scene().Start();
            var player = scene.OnPlayer<TargetPlayerManager>();
            var inventory = scene.OnPlayer<InventoryObjectManager>();
            inventory.Add(scene.Arrow, 3);
            // The spear stack is kept to compare with the inventory after death; the arrows are
            // not.
            var spear = inventory.Add(scene.Spear, 1, true);
            // The camera holder is pitched 30 degrees to show that death levels it (forward.y
            // becomes 0).
            scene.CameraHolder.localEulerAngles = new Vector3(30, 0, 0);
            var log = Log(scene);

            Kill(scene);
            // At 0.5 s the player is frozen and input is off. Vignette and chromatic aberration
            // are published by the player, and only the death animation has started.
            PlayerLoop.RunSeconds(0.5f);

            Assert.True(Frozen(scene));
            Assert.False(InputOn(scene));
            Assert.Equal(0, scene.CameraHolder.forward.y, 3);
            Assert.Same(player, scene.Get<PostProcessingSceneManager>().ActiveVignette.Publisher);
            Assert.Same(player, scene.Get<PostProcessingSceneManager>().ActiveChromaticAberration.Publisher);
            Assert.Equal(new[] { "Player_Death" }, log);
            // One more second brings OnDeath and a pouch with the 3 arrows, leaving the spear as
            // the only stack in the inventory.
            PlayerLoop.RunSeconds(1f);
            Assert.Equal(new[] { "Player_Death", "OnDeath" }, log);
            var pouch = scene.Get<PouchesSceneManager>().Pouches.Single();
            Assert.Equal(new[] { ((Item)scene.Arrow, 3) }, pouch.Stacks.Select(p_s => (p_s.Item, p_s.Amount)));
            Assert.Equal(new[] { spear }, inventory.Stacks);
            // The pouch carries an enabled navigation marker that uses the player config's death
            // pouch definition.
            var navigation = pouch.Container.GameObject.GetComponentInChildren<NavigationObject>();
            Assert.True(navigation.Enabled);
            Assert.Same(scene.PlayerConfig.DeathPouchNavigationDefinition, navigation.Definition);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(3)]
        [InlineData(25)]
        public void Death_WithAToolInHand_FinishesAimAndUnequipsBeforeFreezing(int p_aimFrames)
        {
            var scene = new Scene().Start();
            var equipment = scene.OnPlayer<EquipmentPlayerManager>();
            scene.Equip(scene.Spear, 1, scene.HandSlot);
            var frozenAtUnequip = true;
            // Records whether the player was already frozen when the unequip fired; starting at
            // true makes a missing unequip fail the test too.
            equipment.OnUnequipped += (p_slot, p_item) => frozenAtUnequip = Frozen(scene);
            var log = Log(scene);
            scene.HoldAim(p_aimFrames > 0);
            PlayerLoop.RunFrames(p_aimFrames);
            // Only the 3-frame case is still in the aim start when the hit lands.
            Assert.Equal(p_aimFrames == 3, scene.OnPlayer<IAttackerPlayer>().IsStartingAiming);

            Kill(scene);
            PlayerLoop.RunSeconds(3);

            Assert.False(frozenAtUnequip);
            Assert.Null(equipment.GetHandSlot().ItemStack);
            Assert.False(scene.OnPlayer<IAttackerPlayer>().IsAiming);
            Assert.Equal(p_aimFrames > 0, log.Contains("Aim_Cancel"));
            Assert.Equal("OnDeath", log.Last());
            Assert.True(Frozen(scene));
        }

        [Fact]
        public void Death_WhileTakingAResource_WaitsForTheTakingAnimationThenDropsIt()
        {
            var scene = new Scene().Start();
            var resources = scene.OnPlayer<LargeResourcePlayerManager>();
            // Death during taking waits: after 1 s the player is not frozen, and EndTaking drops
            // the resource and lets the freeze happen.
            resources.StartTaking();

            Kill(scene);
            PlayerLoop.RunSeconds(1);
            Assert.False(Frozen(scene));
            resources.EndTaking();

            Assert.Equal(0, resources.CarriedCount);
            Assert.True(Frozen(scene));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Death_DuringARitual_WaitsForItsEndThenFinishesTheInteraction(bool p_interacting)
        {
            var scene = new Scene().Start();
            // An altar on its own container runs the ritual animation; in one case the player also
            // starts an interaction.
            var altar = new AltarObjectManager(new ObjectContainer(scene.Container, new GameObject("Altar")));
            altar.StartRitualAnimation();
            var interaction = p_interacting ? scene.OnPlayer<InteractionPlayerManager>().StartInteraction() : null;

            Kill(scene);
            PlayerLoop.RunSeconds(1);
            // After 1 s neither the freeze nor the interaction's finish has happened; ending the
            // ritual completes both. When no interaction was started, the null checks pass.
            Assert.False(Frozen(scene) || interaction?.IsFinished == true);
            altar.EndRitualAnimation();

            Assert.True(interaction?.IsFinished ?? true);
            Assert.True(Frozen(scene));
        }

        [Fact]
        public void Death_AtAWorkstation_FinishesItsInteractionThenWaitsForTheFinishAnimation()
        {
            var scene = new Scene().Start();
            var stage = new GameObject("Stage");
            stage.SetActive(false);
            var animator = stage.AddComponent<UnityEngine.Animator>();
            // The installer gets its Installing delegate while the stage is inactive; the stage is
            // then activated and a frame is run before its container is read.
            stage.AddComponent<ModulesInstaller>().Installing = p_container => new AnimatorObjectManager(p_container, animator);
            stage.SetActive(true);
            PlayerLoop.RunFrame();
            var stageAnimator = stage.GetComponent<ModulesInstaller>().ObjectContainer.GetElement<IAnimatorObjectManager>();
            // A looping animation for the stage and a 0.5 s finish animation named Stage_Finish.
            var loop = ScriptableObject.CreateInstance<AnimationDataSO>().Set("_loop", true);
            var finish = ScriptableObject.CreateInstance<AnimationDataSO>().Set("_length", 0.5f);
            finish.name = "Stage_Finish";
            stageAnimator.Play(loop);
            scene.OnPlayer<WorkStationUserPlayerManager>().EnterWorkStation(stage, stageAnimator,
                ScriptableObject.CreateInstance<WorkStationStageConfigSO>().Set("AnimationLoop", loop).Set("AnimationFinish", finish));

            // The kill ends the workstation interaction at once and starts the finish animation,
            // while the freeze waits past its 0.5 s, checked at 0.6 s.
            Kill(scene);

            Assert.Null(scene.OnPlayer<IInteractionPlayerManager>().CurrentInteraction);
            Assert.Same(finish, stageAnimator.CurrentAnimation);
            Assert.False(Frozen(scene));
            PlayerLoop.RunSeconds(0.6f);
            Assert.True(Frozen(scene));
        }

        [Fact]
        public void Death_WaitsUntilThePlayerStopsLeaningAndLands()
        {
            var scene = new Scene().Start();
            var movement = scene.OnPlayer<MovementPlayerManager>();
            // Leaning and airborne when killed: stopping the lean alone does not freeze, but
            // landing does.
            movement.Lean(true);
            movement.Jump();

            Kill(scene);
            PlayerLoop.RunSeconds(1);
            movement.Lean(false);
            Assert.False(Frozen(scene));
            movement.Land();

            Assert.True(Frozen(scene));
        }

        [Fact]
        public void WastedStatus_CollapsesSkipsTheHoursAndWakesUp()
        {
            var scene = new Scene().Start();
            var hud = scene.Get<UiSceneManager>().GetPanel<HUDPanelController>();
            var log = Log(scene);
            var wasted = true;
            // Wasted is reported for one frame only and then cleared, so a single collapse is
            // checked.
            scene.OnPlayer<TargetPlayerManager>().OnGetWastedStatus += () => wasted;
            PlayerLoop.RunFrame();
            wasted = false;

            // At 4 s the player is frozen, input is off, the HUD is faded out and game time has
            // skipped to 8 hours. Seven more seconds finish the wake-up and undo the freeze, input
            // and fade, with no death pouch dropped.
            PlayerLoop.RunSeconds(4);
            Assert.True(Frozen(scene) && !InputOn(scene) && hud.IsFadedOut);
            Assert.Equal(TimeSpan.FromHours(8), scene.Get<DateTimeSceneManager>().GameTime);
            PlayerLoop.RunSeconds(7);

            // The death animation, two wake-up animations and the idle hand animation, then
            // OnWakeUp.
            Assert.Equal(new[] { "Player_Death", "Wake_Up", "Wake_Up", "Idle_Hand", "OnWakeUp" }, log);
            Assert.False(Frozen(scene));
            Assert.True(InputOn(scene));
            Assert.Equal(0, hud.FadeAlpha);
            Assert.Empty(scene.Get<PouchesSceneManager>().Pouches);
        }

        [Fact]
        public void WastedStatus_NoSecondCollapseWhileOneIsInProgress()
        {
            var scene = new Scene().Start();
            var log = Log(scene);
            // Keeps reporting wasted until OnWakeUp is logged, yet only one collapse runs and the
            // clock moves to 8 hours once.
            scene.OnPlayer<TargetPlayerManager>().OnGetWastedStatus += () => !log.Contains("OnWakeUp");

            PlayerLoop.RunSeconds(11);

            Assert.Equal(1, log.Count(p_entry => p_entry == "Player_Death"));
            Assert.Equal(TimeSpan.FromHours(8), scene.Get<DateTimeSceneManager>().GameTime);
            Assert.Contains("OnWakeUp", log);
        }

        [Fact]
        public void WastedStatus_StopsTheDialogueAndDropsTheCarriedResourceFirst()
        {
            var scene = new Scene().Start();
            var dialogues = scene.Get<DialoguesSceneManager>();
            var resources = scene.OnPlayer<LargeResourcePlayerManager>();
            dialogues.StartDialogue("Elder");
            resources.Carry();
            scene.OnPlayer<TargetPlayerManager>().OnGetWastedStatus += () => true;

            // A single frame is enough to end the dialogue, drop the carried resource and freeze.
            PlayerLoop.RunFrame();

            Assert.False(dialogues.IsAnyDialogueActive());
            Assert.Equal(0, resources.CarriedCount);
            Assert.True(Frozen(scene));
        }

        [Fact]
        public void Respawn_ResetsStatisticsAndRestoresThePlayerAtTheWaypoint()
        {
            var scene = new Scene().Start();
            // A +5 modifier on the attack damage stat must be cleared by respawn, returning it to
            // 20.
            var damage = (Statistic)scene.OnPlayer<IStatisticsObjectManager>().GetStatistic(new UintID(CombatSceneConfigSO.ATTACK_DAMAGE_STAT_ID));
            damage.AddModifier(5);
            Kill(scene);
            PlayerLoop.RunSeconds(2);

            // Respawn undoes death: stats and 100 health come back, input is on and the player
            // unfrozen, and the character controller is enabled. The player stands at the respawn
            // waypoint with no vignette, the camera holder is back on the player at height 1.6,
            // and the idle hand animation plays.
            scene.OnPlayer<TargetPlayerManager>().Respawn();

            Assert.Equal(20, damage.GetValue());
            Assert.Equal(100, scene.Health(scene.PlayerContainer).GetValue());
            Assert.True(InputOn(scene));
            Assert.False(Frozen(scene));
            Assert.True(scene.OnPlayer<MovementPlayerManager>().CharacterController.enabled);
            Assert.Equal(scene.RespawnWaypoint.CacheWorldPosition, scene.Player.transform.position);
            Assert.Null(scene.Get<PostProcessingSceneManager>().ActiveVignette);
            Assert.Same(scene.Player.transform, scene.CameraHolder.parent);
            Assert.Equal(new Vector3(0, 1.6f, 0), scene.CameraHolder.localPosition);
            Assert.Equal("Idle_Hand", scene.OnPlayer<IAnimatorObjectManager>().CurrentAnimation.ElementName);
        }

        [Fact]
        public void Respawn_ArmsDeathHandlingAgain()
        {
            var scene = new Scene().Start();
            var log = Log(scene);
            Kill(scene);
            PlayerLoop.RunSeconds(2);
            scene.OnPlayer<TargetPlayerManager>().Respawn();

            // A second kill after respawn must be handled again, giving two OnDeath entries.
            Kill(scene);
            PlayerLoop.RunSeconds(3);

            Assert.True(Frozen(scene));
            Assert.Equal(2, log.Count(p_entry => p_entry == "OnDeath"));
        }

        [Fact]
        public void Fall_HitsForTheRoundedDamage()
        {
            var scene = new Scene().Start();
            float damage = -1;
            scene.OnPlayer<TargetPlayerManager>().OnHit += (p_target, p_args) => damage = p_args.Damage;

            // A fall of 10.6 is rounded to 11 damage, leaving 89 of 100 health, and posts
            // Character_Hit once.
            scene.OnPlayer<MovementPlayerManager>().Fall(10.6f);

            Assert.Equal(11, damage);
            Assert.Equal(89, scene.Health(scene.PlayerContainer).GetValue());
            Assert.Equal(1, Posted(scene.Player, "Character_Hit"));
        }

        [Fact]
        public void DeathPanel_OpensOnDeathAndItsRespawnButtonRespawns()
        {
            var scene = new Scene().Start();
            var panel = scene.Get<UiSceneManager>().GetPanel<DeathUIController>(Scene.DEATH_PANEL_ID);
            var hud = scene.Get<UiSceneManager>().GetPanel<HUDPanelController>();
            // The HUD is shown first so the death panel can be seen to hide it.
            hud.ShowHidePanel(true);
            Kill(scene);
            PlayerLoop.RunSeconds(2);
            // After death the panel is up, the HUD hidden and the cursor free.
            Assert.True(panel.IsActive && !hud.IsActive && PanelController.IsCursorAvailable);

            // Respawn posts Respawn_Button on the camera, moves the player to the waypoint and
            // swaps the panels back.
            Click(scene.DeathPanel, "Btn_Respawn");

            Assert.Equal(1, Posted(scene.Camera.gameObject, "Respawn_Button"));
            Assert.Equal(scene.RespawnWaypoint.CacheWorldPosition, scene.Player.transform.position);
            Assert.True(hud.IsActive);
            Assert.False(panel.IsActive);
        }

        [Fact]
        public void DeathPanel_ButtonsDoNothingOnceClosed()
        {
            var scene = new Scene().Start();
            Kill(scene);
            PlayerLoop.RunSeconds(2);
            // The first click respawns and closes the panel; the player is then moved away so that
            // a second respawn would show.
            Click(scene.DeathPanel, "Btn_Respawn");
            scene.Player.transform.position = Vector3.one;

            // Clicks on the closed panel neither move the player nor load the main menu within 1.5
            // s.
            Click(scene.DeathPanel, "Btn_Respawn");
            Click(scene.DeathPanel, "Btn_MainMenu");
            PlayerLoop.RunSeconds(1.5f);

            Assert.Equal(Vector3.one, scene.Player.transform.position);
            Assert.Null(scene.Project.GetElement<ScenesProjectManager>().LoadedScene);
        }

        [Fact]
        public void DeathPanel_MainMenuLoadsOnlyAfterTheHudFade()
        {
            var scene = new Scene().Start();
            var hud = scene.Get<UiSceneManager>().GetPanel<HUDPanelController>();
            var scenes = scene.Project.GetElement<ScenesProjectManager>();
            Kill(scene);
            PlayerLoop.RunSeconds(2);

            // The scene load waits for the HUD fade: nothing is loaded at 0.9 s, and MainMenu is
            // loaded by 1.1 s with the HUD faded out.
            Click(scene.DeathPanel, "Btn_MainMenu");
            PlayerLoop.RunSeconds(0.9f);
            Assert.Null(scenes.LoadedScene);
            PlayerLoop.RunSeconds(0.2f);

            Assert.Equal(1, Posted(scene.Camera.gameObject, "Main_Menu_Button"));
            Assert.True(hud.IsFadedOut);
            Assert.Equal("MainMenu", scenes.LoadedScene);
        }

        [Fact]
        public void DeathPanel_MainMenuWithoutAHudLoadsAtOnce()
        {
            var scene = new Scene().Start();
            // With no HUD controller the main menu loads during the click itself, with no frames
            // run.
            scene.Get<UiSceneManager>().GetPanel<DeathUIController>(Scene.DEATH_PANEL_ID).Set("_hudController", null);
            Kill(scene);
            PlayerLoop.RunSeconds(2);

            Click(scene.DeathPanel, "Btn_MainMenu");

            Assert.Equal("MainMenu", scene.Project.GetElement<ScenesProjectManager>().LoadedScene);
        }

        [Fact]
        public void UnstuckButton_RespawnsAtTheWaypointNearestToWhereThePlayerWas()
        {
            var scene = new Scene().Start();
            var resources = scene.OnPlayer<LargeResourcePlayerManager>();
            // Carrying and interacting when unstuck is used: both are ended, and from (45, 0, 45)
            // the player goes to the UnstuckFar waypoint.
            resources.Carry();
            var interaction = scene.OnPlayer<InteractionPlayerManager>().StartInteraction();
            scene.Player.transform.position = new Vector3(45, 0, 45);

            Unstuck(scene);

            Assert.Equal(0, resources.CarriedCount);
            Assert.True(interaction.IsFinished);
            Assert.Equal(scene.UnstuckFar.CacheWorldPosition, scene.Player.transform.position);
            Assert.Equal(1, Posted(scene.Camera.gameObject, "Select"));
        }

        [Fact]
        public void UnstuckButton_WithoutWaypointsOnlyRespawns()
        {
            var scene = new Scene();
            // An empty waypoint list is set before Start; unstuck then falls back to the respawn
            // waypoint.
            scene.UnstuckScheme.Set("_waypointDefinitions", new WaypointDefinitionSO[0]);
            scene.Start();

            Unstuck(scene);

            Assert.Equal(scene.RespawnWaypoint.CacheWorldPosition, scene.Player.transform.position);
            Assert.Equal(1, Posted(scene.Camera.gameObject, "Select"));
        }

        [Fact]
        public void UnstuckButton_ReactivatedPanelRunsOnce()
        {
            var scene = new Scene().Start();
            var panel = scene.Get<UiSceneManager>().GetPanel<UnstuckUIController>(Scene.UNSTUCK_PANEL_ID);
            // Showing and hiding the panel once before the real use must not leave an extra
            // handler, so exactly one Select is posted.
            panel.ShowHidePanel(true);
            panel.ShowHidePanel(false);

            Unstuck(scene);

            Assert.Equal(1, Posted(scene.Camera.gameObject, "Select"));
        }
    }
}
