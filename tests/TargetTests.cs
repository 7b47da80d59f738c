/*
 * Tests for combat targets in a scene built by `Scene` and started before most assertions. Tests
 * either hit the dummy directly with `HitArgs` or cast a ray at one of its limb triggers, then
 * read health, events, sounds, layers, blood effects and visual-scripting run counts. Hit and die
 * actions are only observed after `PlayerLoop.RunFrames`. Some tests change installer, config or
 * statistic fields before `Start`, since those fields are set up when the scene starts.
 */
using System.Linq;
using ElleLia.Core.Statistics.Data;
using ElleLia.Core.Statistics.Logic;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Combat.Example;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Save.Logic;
using GameCreator.Runtime.VisualScripting;
using UnityEngine;
using Xunit;
using Event = AK.Wwise.Event;

namespace ElleLia.VF.Combat.Tests
{
    public class TargetTests
    {
        /// <summary>
        /// Casts from one unit in front of the limb along +Z for two units, so the limb's position
        /// lies midway along the ray. Only layer 15 is tested, which is one of the config's hit
        /// layers.
        /// </summary>
        private static RaycastHit HitOn(TargetLimbTrigger p_limb)
        {
            Physics.Raycast(p_limb.transform.position - Vector3.forward, Vector3.forward, out var hit, 2, 1 << 15);
            return hit;
        }

        /// <summary>
        /// Names of every blood effect currently in the scene, in the order Unity returns them.
        /// </summary>
        private static string[] Blood() => Object.FindObjectsOfType<BFX_BloodSettings>().Select(p_blood => p_blood.name).ToArray();

        [Fact]
        public void InstallBindings_ServesTheConfigInTheSceneContainer()
        {
            var scene = new Scene().Start();
            var config = scene.Get<ICombatSceneManager>().Config;

            Assert.Same(scene.Config, config);
            // Layers 0, 9 and 15 give 1 + 512 + 32768 = 33281.
            Assert.Equal(1 << 0 | 1 << 9 | 1 << 15, (int)config.HitLayers);
            Assert.True(config.IsCategoryTwoHanded(scene.BowsCategory));
            Assert.False(config.IsCategoryTwoHanded(scene.ArrowCategory));
            Assert.False(config.IsCategoryTwoHanded(null));
            // A fresh config with nothing assigned still answers false for null rather than
            // failing.
            Assert.False(ScriptableObject.CreateInstance<CombatSceneConfigSO>().IsCategoryTwoHanded(null));
        }

        [Fact]
        public void Hit_LowersHealthByDamageLessResistanceThenRunsHitActionsOnce()
        {
            var scene = new Scene().Start();
            var health = scene.Health(scene.DummyContainer);
            // -1 marks a handler that never ran.
            float before = -1, after = -1;
            scene.DummyTarget.OnBeforeHit += (p_target, p_args) => before = health.GetValue();
            scene.DummyTarget.OnHit += (p_target, p_args) => after = health.GetValue();

            scene.DummyTarget.Hit(new HitArgs(scene.PlayerContainer, 20));

            Assert.Equal(45, health.GetValue());
            // `OnBeforeHit` sees the full 60 health. `OnHit` sees 45, after 20 damage less the
            // dummy's 0.25 resistance, 20 × 0.75 = 15.
            Assert.Equal((60f, 45f), (before, after));
            Assert.Contains(scene.Config.CharacterHitSfxEvent, Event.PlayingOn(scene.Dummy));
            // Hit actions are deferred and have not run in the same frame as the hit.
            Assert.Equal(0, scene.DummyOnHit.RunCount);
            PlayerLoop.RunFrames(3);
            Assert.Equal(1, scene.DummyOnHit.RunCount);
        }

        [Fact]
        public void Hit_DamageChangedBeforeTheHitIsApplied()
        {
            var scene = new Scene().Start();
            scene.DummyTarget.OnBeforeHit += (p_target, p_args) => p_args.Damage = 40;

            scene.DummyTarget.Hit(new HitArgs(scene.PlayerContainer, 20));

            // The handler's 40 replaces the 20 before resistance applies: 40 × 0.75 = 30 taken, 60
            // − 30 = 30 left.
            Assert.Equal(30, scene.Health(scene.DummyContainer).GetValue());
        }

        [Fact]
        public void Hit_ResistanceOfOneOrMoreBlocksAllDamage_NoResistanceStatisticBlocksNone()
        {
            var resistant = new Scene();
            // Raises the dummy's first statistic, its resistance, to 1.5, which should leave
            // health untouched.
            resistant.DummyStatistics.StatisticsData[0].Set("_baseValue", 1.5f);
            resistant.Start().DummyTarget.Hit(new HitArgs(resistant.PlayerContainer, 20));
            var plain = new Scene();
            // With no statistics at all, there is no resistance, so the full 20 lands: 60 − 20 =
            // 40.
            plain.DummyStatistics.Set("StatisticsData", new StatisticDefinitionSO[0]);
            plain.Start().DummyTarget.Hit(new HitArgs(plain.PlayerContainer, 20));

            Assert.Equal(60, resistant.Health(resistant.DummyContainer).GetValue());
            Assert.Equal(40, plain.Health(plain.DummyContainer).GetValue());
        }

        [Fact]
        public void LimbHit_ScalesDamageByTheLimbAndSpawnsBloodInTurn()
        {
            var scene = new Scene().Start();
            var head = scene.DummyLimb("Head");
            float seen = 0;
            scene.DummyTarget.OnHit += (p_target, p_args) => seen = p_args.Damage;
            var hit = HitOn(head);

            head.Hit(scene.PlayerContainer, hit, 10);

            // 10 x modifier 2, then resistance 0.25 takes a quarter.
            Assert.Equal(20, seen);
            Assert.Equal(45, scene.Health(scene.DummyContainer).GetValue());
            // Exactly one blood effect exists after the first limb hit.
            var blood = Object.FindObjectsOfType<BFX_BloodSettings>().Single();
            Assert.Equal(hit.point, blood.transform.position);
            // Blood spawns at the ray's hit point with ground height 0.
            Assert.Equal(0, blood.GroundHeight);
            head.Hit(scene.PlayerContainer, hit, 1);
            head.Hit(scene.PlayerContainer, hit, 1);
            // Blood prefabs alternate A, B, A across successive limb hits, even with 1 damage.
            Assert.Equal(new[] { "Blood_A(Clone)", "Blood_B(Clone)", "Blood_A(Clone)" }, Blood());
        }

        [Fact]
        public void KillAtStart_DiesOnTheFirstTickAndBleedsNever()
        {
            var scene = new Scene();
            scene.DummyInstaller.Set("_killAtStart", true);
            scene.Start();

            // `_killAtStart` makes the dummy dead as soon as the scene starts, before any hit.
            Assert.True(scene.DummyTarget.IsDead);
            scene.DummyTarget.LimbHit(new LimbHitArgs(scene.PlayerContainer, HitOn(scene.DummyLimb("Torso")), 10));
            // Limb hits on an already-dead target spawn no blood.
            Assert.Empty(Blood());
        }

        [Fact]
        public void Death_HandledOnceWithLayersSoundLootAndDieActions()
        {
            var scene = new Scene().Start();
            var deaths = 0;
            var hits = 0;
            scene.DummyTarget.OnDeath += () => deaths++;
            scene.DummyTarget.OnHit += (p_target, p_args) => hits++;
            var torso = scene.DummyLimb("Torso");

            // 100 damage is more than the dummy's 60 health, so this hit kills it.
            scene.DummyTarget.Hit(new HitArgs(scene.PlayerContainer, 100));

            Assert.Equal((true, 1), (scene.DummyTarget.IsDead, deaths));
            // Both the root and its limbs move to layer 7 on death.
            Assert.Equal((7, 7), (scene.Dummy.layer, torso.gameObject.layer));
            Assert.Contains(scene.Config.CharacterDeathSfxEvent, Event.PlayingOn(scene.Dummy));
            // The lethal hit plays only the death sound, not the hit sound.
            Assert.DoesNotContain(scene.Config.CharacterHitSfxEvent, Event.PlayingOn(scene.Dummy));
            Assert.True(scene.DummyContainer.GetElement<LootableObjectManager>().IsActive);
            PlayerLoop.RunFrames(3);
            // After the frames, die actions ran once and the scene's own hit actions did not run.
            Assert.Equal((1, 0), (scene.DummyOnDie.RunCount, scene.DummyOnHit.RunCount));
            torso.Hit(scene.PlayerContainer, HitOn(torso), 10);
            scene.DummyContainer.GetElement<TargetObjectManager>().Kill();
            // A later limb hit and an explicit `Kill` on the dead target raise neither the death
            // count nor the hit count.
            Assert.Equal((1, 1), (deaths, hits));
        }

        [Fact]
        public void Death_SmallInteractionLayerAndSilentWhileASaveLoads()
        {
            var scene = new Scene();
            scene.DummyConfig.Set("_changeToSmallInteractionAfterDeath", true);
            scene.Project.GetElement<SaveProjectManager>().IsLoadingGame = true;

            scene.Start().DummyContainer.GetElement<TargetObjectManager>().Kill();

            // With small interaction enabled, limbs go to layer 18 instead of 7.
            Assert.Equal(18, scene.DummyLimb("Head").gameObject.layer);
            // While a save is loading, death plays no sound.
            Assert.DoesNotContain(scene.Config.CharacterDeathSfxEvent, Event.PlayingOn(scene.Dummy));
        }

        [Fact]
        public void Triggers_ExecuteOnceOnTheUpdateAfterTheirEvent_EnabledBeforeOrAfterInstall()
        {
            var scene = new Scene();
            var onHit = Trigger(new TriggerTargetOnHit().Set("_objectInstaller", scene.DummyInstaller));
            scene.Start();
            var onDie = Trigger(new TriggerTargetOnDie().Set("_objectInstaller", scene.DummyInstaller));

            scene.DummyTarget.Hit(new HitArgs(scene.PlayerContainer, 10));
            scene.DummyTarget.Hit(new HitArgs(scene.PlayerContainer, 10));
            // Two hits in one frame have not yet run the trigger.
            Assert.Equal(0, onHit.RunCount);
            PlayerLoop.RunFrames(3);
            // Both hits ran the trigger only once, and the die trigger stayed idle.
            Assert.Equal((1, 0), (onHit.RunCount, onDie.RunCount));
            scene.DummyTarget.Hit(new HitArgs(scene.PlayerContainer, 100));
            PlayerLoop.RunFrames(3);
            // The lethal hit runs the hit trigger a second time and the die trigger once.
            Assert.Equal((2, 1), (onHit.RunCount, onDie.RunCount));
        }

        private static Actions Trigger(GameCreator.Runtime.VisualScripting.Event p_event)
        {
            var trigger = new GameObject("Trigger");
            // The object stays inactive while its trigger is wired, so the trigger starts with its
            // event and actions already set.
            trigger.SetActive(false);
            var actions = trigger.AddComponent<Actions>();
            trigger.AddComponent<Trigger>().Set("_triggerEvent", p_event).Set("_actions", actions);
            trigger.SetActive(true);
            return actions;
        }

        [Fact]
        public void LimbData_DatabaseServesItsDefinitionsWithShownNames()
        {
            var arm = ScriptableObject.CreateInstance<TargetLimbDefinitionSO>();
            arm.name = "Left_Arm_Definition";
            var database = ScriptableObject.CreateInstance<TargetLimbsDatabaseSO>().Set("Elements", new[] { arm });

            Assert.Same(arm, database.Elements.Single());
            // "Left_Arm_Definition" shows as "Left Arm ": underscores become spaces and
            // "Definition" is dropped, keeping the trailing space.
            Assert.Equal("Left Arm ", arm.ElementName);
        }
    }
}
