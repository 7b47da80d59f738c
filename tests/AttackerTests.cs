/*
 * Exercises the player's melee swing, aiming and shooting with spear and bow, projectile flight
 * and sticking, and terrain hit effects. Each test builds a fresh Scene, drives input through it
 * and advances time with PlayerLoop before asserting. Shared helpers build an already-aiming
 * scene, read the player's current animation and the dummy's health, and pick out the one launched
 * projectile. Timings rest on the loop's frame step: flight assertions multiply speeds by 0.02 s
 * per frame, and 0.16 s is waited after a shot before a projectile is looked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Animator.Logic;
using ElleLia.VF.Combat.Example;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Movement.Data;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Terrain.Logic;
using UnityEngine;
using Xunit;
using Event = AK.Wwise.Event;
using Object = UnityEngine.Object;
using Switch = AK.Wwise.Switch;

namespace ElleLia.VF.Combat.Tests
{
    public class AttackerTests
    {
        /// <summary>
        /// Collects every Transform whose name matches exactly, so tests can count spawned emitters
        /// and effect clones such as "Dust(Clone)".
        /// </summary>
        private static Transform[] Named(string p_name) => Object.FindObjectsOfType<Transform>().Where(p_t => p_t.name == p_name).ToArray();

        /// <summary>
        /// Compares by distance with a 1e-3 tolerance, loose enough for float drift from rotations
        /// and per-frame integration; the message shows both vectors.
        /// </summary>
        private static void AssertNear(Vector3 p_expected, Vector3 p_actual) =>
            Assert.True(Vector3.Distance(p_expected, p_actual) < 1e-3f, $"expected {p_expected}, got {p_actual}");

        /// <summary>
        /// Builds a started scene that is already aiming. p_setup runs before anything is equipped,
        /// so it can change position, pitch, delegates or limbs first. The tool goes into the hand
        /// slot, and arrows go into the quiver only when p_arrows is above zero. Then 0.4 s are run
        /// so the aim start has passed, and the scene is returned for the caller to shoot or
        /// inspect.
        /// </summary>
        private static Scene Aim(Func<Scene, ToolItem> p_tool, int p_arrows = 0, Action<Scene> p_setup = null)
        {
            var scene = new Scene().Start();
            p_setup?.Invoke(scene);
            scene.Equip(p_tool(scene), 1, scene.HandSlot);
            if (p_arrows > 0)
                scene.Equip(scene.Arrow, p_arrows, scene.QuiverSlot);
            scene.HoldAim(true);
            PlayerLoop.RunSeconds(0.4f);
            return scene;
        }

        /// <summary>
        /// Can be null when nothing plays, which the last-arrow test asserts.
        /// </summary>
        private static AnimationDataSO Playing(Scene p_scene) => p_scene.OnPlayer<IAnimatorObjectManager>().CurrentAnimation;

        private static float DummyHealth(Scene p_scene) => p_scene.Health(p_scene.DummyContainer).GetValue();

        /// <summary>
        /// Picks the one projectile of type T whose Damage is above zero, skipping instances with
        /// no damage; Single fails the test when none or several match.
        /// </summary>
        private static T Launched<T>() where T : Projectile => Object.FindObjectsOfType<T>().Single(p_p => p_p.Damage > 0);

        [Fact]
        public void Swing_HitsTheLimbInFrontWithTheDamageStat()
        {
            var scene = new Scene().Start();
            var hits = new List<(TargetLimbTrigger, float)>();
            // Records every reported limb and damage, so the assertion also proves there was
            // exactly one hit.
            scene.OnPlayer<IAttacker>().OnTargetHit += (p_limb, p_damage) => hits.Add((p_limb, p_damage));

            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);

            // The hit reports the damage stat of 20, while health falls from 60 (the value a
            // cancelled swing leaves) to 45.
            Assert.Equal(new[] { (scene.DummyLimb("Torso"), 20f) }, hits);
            Assert.Equal(45, DummyHealth(scene));
        }

        [Fact]
        public void HoldAim_PlaysStartThenLoopAndReleaseCancels()
        {
            var scene = new Scene().Start();
            scene.Equip(scene.Bow, 1, scene.HandSlot);
            scene.Equip(scene.Arrow, 3, scene.QuiverSlot);
            var attacker = scene.OnPlayer<IAttackerPlayer>();
            var movement = scene.OnPlayer<MovementPlayerManager>();

            // One frame after pressing, the start animation plays and the movement composite is
            // still on; after 0.3 s more the loop plays and the composite is disabled.
            scene.HoldAim(true);
            PlayerLoop.RunFrame();
            Assert.True(attacker.IsAiming && attacker.IsStartingAiming);
            Assert.Same(scene.Config.AimStartAnimationDefinition, Playing(scene));
            Assert.False(movement.DisableComposite);
            PlayerLoop.RunSeconds(0.3f);
            Assert.Same(scene.Config.AimLoopAnimationDefinition, Playing(scene));
            Assert.True(movement.DisableComposite);

            // Releasing cancels at once: one frame later aiming is off, the cancel animation plays
            // and the composite is back on.
            scene.HoldAim(false);
            PlayerLoop.RunFrame();
            Assert.False(attacker.IsAiming);
            Assert.Same(scene.Config.AimCancelAnimationDefinition, Playing(scene));
            Assert.False(movement.DisableComposite);
        }

        [Fact]
        public void AimShoot_WithASpear_ThrowsACopyFromTheScreenCentreAndRemovesIt()
        {
            var scene = Aim(p_scene => p_scene.Spear);

            // The shoot animation starts on the press itself, before any frame runs.
            scene.PressAimShoot();
            Assert.Same(scene.Config.AimShootAnimationDefinition, Playing(scene));
            // The spear is out 0.16 s after the press. It appears at the screen-centre point (0,
            // 1.6, 0.3), and neither the hand nor the inventory holds it any more.
            PlayerLoop.RunSeconds(0.16f);
            var spear = Launched<SpearProjectile>();
            AssertNear(new Vector3(0, 1.6f, 0.3f), spear.transform.position);
            Assert.Equal(40, spear.Damage); // damage stat 20 x throw modifier 2
            Assert.Null(scene.OnPlayer<IEquipmentPlayerManager>().GetItemInHand<ToolItem>());
            Assert.DoesNotContain(scene.OnPlayer<InventoryObjectManager>().Stacks, p_s => p_s.Item == scene.Spear);
            PlayerLoop.RunFrame();
            // One 0.02 s frame at 15 units per second moves it 0.3 along z: 0.3 + 0.3 = 0.6.
            Assert.Equal(0.3f + 15 * 0.02f, spear.transform.position.z, 3);
        }

        [Fact]
        public void AimShoot_WithABow_ShootsAnArrowFromTheQuiverAndReloads()
        {
            var scene = Aim(p_scene => p_scene.Bow, 3);
            var quiver = scene.OnPlayer<EquipmentPlayerManager>().GetSlot(scene.QuiverSlot);
            // The arrow must start exactly where the quiver's object stands.
            var start = quiver.GO.transform.position;

            scene.PressAimShoot();
            PlayerLoop.RunSeconds(0.16f);
            var arrow = Launched<ArrowProjectile>();
            AssertNear(start, arrow.transform.position);
            Assert.Equal(20, arrow.Damage);
            // Three arrows less the one shot leaves 2; the reload animation follows, and the
            // quiver stays visible because arrows remain.
            Assert.Equal(2, quiver.ItemStack.Amount);
            Assert.Same(scene.Config.ReloadAnimationDefinition, Playing(scene));
            Assert.True(quiver.GO.activeSelf);
            PlayerLoop.RunFrame();
            // Arrows fly at 20 units per second, so one 0.02 s frame adds 0.4 to z.
            Assert.Equal(start.z + 20 * 0.02f, arrow.transform.position.z, 3);
        }

        [Fact]
        public void Launch_FallsFacingItsVelocityThenSnapsToTheFirstHit()
        {
            var scene = new Scene().Start();
            // A spear prefab copy placed by hand and pitched 90 degrees about x, so its up axis
            // points along +z.
            var spear = Object.Instantiate(scene.Spear.EquippableData.GetPrefab(), new Vector3(0, 1.5f, 0.5f), Quaternion.Euler(90, 0, 0))
                .GetComponent<Projectile>();
            var hits = new List<RaycastHit>();
            spear.OnHit += (p_projectile, p_hit) => hits.Add(p_hit);
            // A target's own collider on the default layer, right ahead: no hit, the spear flies through.
            scene.Dummy.AddComponent<Collider>().Set("center", new Vector3(0, 1.5f, -0.7f)).Set("size", new Vector3(1, 1, 0.2f));

            spear.Launch(5, 10, scene.Config.HitLayers);
            var start = spear.transform.position;
            PlayerLoop.RunFrame();
            var step = spear.transform.position - start;
            // The first frame moves 5 x 0.02 = 0.1 along z and drops 9.8 x 0.02 x 0.02, one frame
            // of gravity.
            AssertNear(new Vector3(0, -9.8f * 0.02f * 0.02f, 0.1f), step);
            // The spear turns so its up axis follows the direction of that step.
            AssertNear(step.normalized, spear.transform.up);
            PlayerLoop.RunSeconds(0.3f);

            // Exactly one hit after 0.3 s of flight: the spear passed the dummy's extra collider
            // and stopped at the torso limb, with its penetration point on the hit point.
            var hit = Assert.Single(hits);
            Assert.Same(scene.DummyLimb("Torso").transform, hit.transform);
            AssertNear(hit.point, spear.PenetrationPoint.position);
            var at = spear.transform.position;
            // Five more frames leave the stuck spear exactly where it stopped.
            PlayerLoop.RunFrames(5);
            Assert.Equal(at, spear.transform.position);
        }

        [Fact]
        public void Swing_AtTerrain_SpawnsDustAndSoundThenBlocksSurfaceHitsForASecond()
        {
            var scene = new Scene().Start();
            // Pitching the camera holder 90 degrees about x turns its forward straight down, so
            // the swing meets the ground.
            scene.CameraHolder.localRotation = Quaternion.Euler(90, 0, 0);

            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);
            // One emitter and one dust clone appear; the emitter carries the terrain config's hit
            // event and a Surface switch of Grass.
            var emitter = Assert.Single(Named("Hit Position")).gameObject;
            Assert.Single(Named("Dust(Clone)"));
            Assert.Equal(new[] { scene.Get<ITerrainSceneManager>().Config.HitEvent }, Event.PlayingOn(emitter));
            Assert.Equal("Grass", Switch.GetValue(emitter, "Surface").Name);

            // The second swing lands within the block window and spawns nothing; the third, after
            // the window has run out, adds a second emitter and dust clone.
            scene.Swing();
            PlayerLoop.RunSeconds(0.7f);
            Assert.Single(Named("Hit Position"));
            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);
            Assert.Equal(2, Named("Hit Position").Length);
            Assert.Equal(2, Named("Dust(Clone)").Length);
        }

        [Fact]
        public void Swing_AtTheRock_SpawnsSparksAndPostsTheToolEventWithTheStoneSwitch()
        {
            var scene = new Scene().Start();
            // A tool with its own surface hit event, which must be posted ahead of the terrain's
            // event.
            var pick = new ToolItem("Pick") { SurfaceHitEvent = new Event { Name = "Pick_Hit" } };
            scene.Equip(pick, 1, scene.HandSlot);
            // Standing at x -3 with a 20 degree pitch aims the swing at the rock. The emitter ends
            // at z 1.5 with a Stone switch, and sparks appear instead of dust.
            scene.Player.transform.position = new Vector3(-3, 0, 0);
            scene.CameraHolder.localRotation = Quaternion.Euler(20, 0, 0);

            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);

            var emitter = Assert.Single(Named("Hit Position")).gameObject;
            Assert.Equal(1.5f, emitter.transform.position.z, 3);
            Assert.Single(Named("Sparks(Clone)"));
            Assert.Equal(new[] { pick.SurfaceHitEvent, scene.Get<ITerrainSceneManager>().Config.HitEvent }, Event.PlayingOn(emitter));
            Assert.Equal("Stone", Switch.GetValue(emitter, "Surface").Name);
        }

        [Theory]
        [InlineData(-1.1f, 45f)]
        [InlineData(-1.5f, 60f)]
        public void Swing_ReachesOnlyAsFarAsTheRangeStat(float p_playerZ, float p_dummyHealth)
        {
            var scene = new Scene().Start();
            scene.Player.transform.position = new Vector3(0, 0, p_playerZ);

            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);

            Assert.Equal(p_dummyHealth, DummyHealth(scene));
            Assert.Empty(Named("Hit Position"));
        }

        [Fact]
        public void Swing_CancelledWhenAnyCanAttackHandlerSaysNo()
        {
            var scene = new Scene().Start();
            // A refusing handler followed by an agreeing one still cancels the swing: any false
            // answer wins, and the dummy's 60 is left untouched.
            scene.OnPlayer<IAttacker>().CanAttackDelegate += () => false;
            scene.OnPlayer<IAttacker>().CanAttackDelegate += () => true;

            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);

            Assert.Equal(60, DummyHealth(scene));
        }

        [Fact]
        public void Swing_HitsTheSameTargetOnlyOnceAnAnimation()
        {
            var scene = new Scene();
            // The attack animation gets two attack events, at 0.25 and 0.75 of its length, set on
            // the config before Start is called.
            scene.Config.AttackAnimDefinition.Set("_events", new[] { 0.25f, 0.75f }
                .Select(p_t => new AnimationEventEntry { Definition = scene.AttackEvent, NormalizedTime = p_t }).ToArray());
            scene.Start();

            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);
            // Both events of one swing cost the dummy only 15 (60 to 45); the next swing is a new
            // animation and hits again, down to 30.
            Assert.Equal(45, DummyHealth(scene));
            scene.Swing();
            PlayerLoop.RunSeconds(0.4f);
            Assert.Equal(30, DummyHealth(scene));
        }

        [Fact]
        public void HoldAim_RefusedByCanAimDelegateSprintOrABowWithoutArrows()
        {
            // Each case below builds its own aiming scene.
            bool Aims(Scene p_scene) => p_scene.OnPlayer<IAttackerPlayer>().IsAiming;

            // Aiming is refused by a false CanAimDelegate, by sprinting and by a bow with no
            // arrows; a spear needs no ammunition and aims.
            Assert.False(Aims(Aim(p_scene => p_scene.Bow, 3, p_scene => p_scene.OnPlayer<IAttackerPlayer>().CanAimDelegate += () => false)));
            Assert.False(Aims(Aim(p_scene => p_scene.Bow, 3, p_scene => p_scene.OnPlayer<MovementPlayerManager>().Speed = MoveSpeed.Sprint)));
            Assert.False(Aims(Aim(p_scene => p_scene.Bow)));
            Assert.True(Aims(Aim(p_scene => p_scene.Spear)));

            // Sprinting after aim has begun cancels it on the next frame and plays the cancel
            // animation.
            var scene = Aim(p_scene => p_scene.Bow, 3);
            scene.OnPlayer<MovementPlayerManager>().Speed = MoveSpeed.Sprint;
            PlayerLoop.RunFrame();
            Assert.False(Aims(scene));
            Assert.Same(scene.Config.AimCancelAnimationDefinition, Playing(scene));
        }

        [Fact]
        public void AimShoot_TheLastArrow_HidesTheQuiverWithoutReloadingOrAimingAgain()
        {
            // With one arrow, the shot empties the quiver. After 0.6 s the stack is gone, the
            // quiver object is hidden, aim and composite are off and no animation is left playing.
            var scene = Aim(p_scene => p_scene.Bow, 1);
            var quiver = scene.OnPlayer<EquipmentPlayerManager>().GetSlot(scene.QuiverSlot);

            scene.PressAimShoot();
            PlayerLoop.RunSeconds(0.6f);

            Assert.DoesNotContain(scene.OnPlayer<InventoryObjectManager>().Stacks, p_s => p_s.Item == scene.Arrow);
            Assert.False(quiver.GO.activeSelf);
            Assert.False(scene.OnPlayer<IAttackerPlayer>().IsAiming);
            Assert.False(scene.OnPlayer<IMovementPlayerManager>().DisableComposite);
            Assert.Null(Playing(scene));
        }

        [Theory]
        [InlineData(ProjectileSize.Medium, true)]
        [InlineData(ProjectileSize.Small, false)]
        public void AimShoot_ArrowSticksToTheTargetOnlyIfTheLimbAllowsItsSize(ProjectileSize p_minSize, bool p_sticks)
        {
            // The torso limb's minimum sticking size is set in setup, before anything is equipped.
            var scene = Aim(p_scene => p_scene.Bow, 3, p_scene => p_scene.DummyLimb("Torso").Set("_stickingProjectileMinSize", p_minSize));

            scene.PressAimShoot();
            PlayerLoop.RunSeconds(0.4f);

            var arrow = Launched<ArrowProjectile>();
            // Either way the hit costs 15 and the arrow moves to layer 18; it is parented to the
            // dummy only when the minimum is Medium.
            Assert.Equal(45, DummyHealth(scene));
            Assert.Same(p_sticks ? scene.Dummy.transform : null, arrow.transform.parent);
            Assert.Equal(18, arrow.gameObject.layer);
            // A minute later the arrow object is destroyed, so its Unity bool conversion is false.
            PlayerLoop.RunSeconds(60);
            Assert.False(arrow);
        }

        [Theory]
        [InlineData(0f, 60f, "Terrain")]
        [InlineData(-3f, 20f, "Rock")]
        public void AimShoot_SpearSticksToTerrainOrAStickingSurface(float p_playerX, float p_pitch, string p_stuckTo)
        {
            // At x 0 with a 60 degree pitch the spear goes into the ground and is parented to
            // Terrain; at x -3 with 20 degrees it goes into the rock and is parented to Rock.
            var scene = Aim(p_scene => p_scene.Spear, 0, p_scene =>
            {
                p_scene.Player.transform.position = new Vector3(p_playerX, 0, 0);
                p_scene.CameraHolder.localRotation = Quaternion.Euler(p_pitch, 0, 0);
            });

            scene.PressAimShoot();
            PlayerLoop.RunSeconds(0.5f);

            Assert.Equal(p_stuckTo, Launched<SpearProjectile>().transform.parent.name);
        }

        [Fact]
        public void AimShoot_ArrowMergesOntoTheCameraLine()
        {
            // With the player yawed 90 degrees, after the 0.16 s release delay and 0.46 s of
            // flight, the arrow must lie in the camera's vertical plane, with no offset along its
            // right axis.
            var scene = Aim(p_scene => p_scene.Bow, 3, p_scene => p_scene.Player.transform.rotation = Quaternion.Euler(0, 90, 0));

            scene.PressAimShoot();
            PlayerLoop.RunSeconds(0.16f + 0.46f);

            var offset = Launched<ArrowProjectile>().transform.position - scene.Camera.transform.position;
            Assert.Equal(0, Vector3.Dot(offset, scene.Camera.transform.right), 3);
        }

        [Fact]
        public void CanInteractNow_FalseWhileAimingOrReloading()
        {
            var scene = new Scene().Start();
            var interaction = scene.OnPlayer<InteractionPlayerManager>();
            interaction.SelectedInteractable = scene.Rock;
            scene.Equip(scene.Bow, 1, scene.HandSlot);
            scene.Equip(scene.Arrow, 3, scene.QuiverSlot);
            // Interaction is possible before aiming. It is refused from the first aim frame,
            // through the loop, the shot and 0.3 s of reload, and allowed again 0.8 s after the
            // release.
            Assert.True(interaction.CanInteractNow);

            scene.HoldAim(true);
            PlayerLoop.RunFrame();
            Assert.False(interaction.CanInteractNow);
            PlayerLoop.RunSeconds(0.4f);
            Assert.False(interaction.CanInteractNow);
            scene.PressAimShoot();
            scene.HoldAim(false);
            PlayerLoop.RunSeconds(0.3f);
            Assert.False(interaction.CanInteractNow);
            PlayerLoop.RunSeconds(0.5f);
            Assert.True(interaction.CanInteractNow);
        }

        [Fact]
        public void ToggleAlternativeBowArms_ShiftsAndTurnsTheArmsThenUndoes()
        {
            var scene = new Scene().Start();
            var attacker = scene.OnPlayer<IAttackerPlayer>();

            // The first toggle moves the arms 0.11 along x and yaws them -2.8 degrees; the second
            // returns both to zero.
            attacker.ToggleAlternativeBowArms();
            AssertNear(new Vector3(0.11f, 0, 0), scene.Arms.localPosition);
            AssertNear(Quaternion.Euler(0, -2.8f, 0) * Vector3.forward, scene.Arms.localRotation * Vector3.forward);
            attacker.ToggleAlternativeBowArms();
            AssertNear(Vector3.zero, scene.Arms.localPosition);
            AssertNear(Vector3.forward, scene.Arms.localRotation * Vector3.forward);
        }
    }
}
