// The host's part (what Unity and the scene do in the game): builds one combat scene with the real combat
// classes and the stand-ins, the assets' serialized fields set as the inspector would set them.
using System;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Animator.Logic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.Audio.Logic;
using ElleLia.Core.Statistics.Data;
using ElleLia.Core.Statistics.Logic;
using ElleLia.Core.UI.Logic;
using ElleLia.Core.UI.Presentation;
using ElleLia.Services.Input.Logic;
using ElleLia.Services.Logic;
using ElleLia.Utility;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Combat.Presentation;
using ElleLia.VF.Compass.Data;
using ElleLia.VF.Compass.Logic;
using ElleLia.VF.Construction.Data;
using ElleLia.VF.DateTime.Logic;
using ElleLia.VF.Dialogues.Logic;
using ElleLia.VF.Extraction.Logic;
using ElleLia.VF.Gods.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Items.Inventory.Logic;
using ElleLia.VF.Items.Inventory.Pouches.Logic;
using ElleLia.VF.LargeResources.Logic;
using ElleLia.VF.Movement.Logic;
using ElleLia.VF.Production.Logic;
using ElleLia.VF.Save.Logic;
using ElleLia.VF.Settlement.Logic;
using ElleLia.VF.Terrain.Data;
using ElleLia.VF.Terrain.Logic;
using ElleLia.VF.Terrain.Waypoints.Data;
using ElleLia.VF.Terrain.Waypoints.Logic;
using ElleLia.VF.UI.Presentation;
using ElleLia.VF.Visualization.Logic;
using GameCreator.Runtime.Characters;
using GameCreator.Runtime.VisualScripting;
using UnityEngine;
using Zenject;
using Event = AK.Wwise.Event;

namespace ElleLia.VF.Combat.Example
{
    /// <summary>
    /// Installs the managers of the game's other modules on an object, as their own installers would.
    /// </summary>
    public class ModulesInstaller : ObjectContainerInstaller
    {
        /// <summary>
        /// Scene sets this callback before the first frame. Install hands it the object's container
        /// so it can construct managers on that container; a null callback installs nothing.
        /// </summary>
        public Action<IObjectContainer> Installing;

        public override void Install() => Installing?.Invoke(Container);
    }

    /// <summary>
    /// Player (tagged Player) at the origin looking along +z, a target dummy 2 m ahead, terrain, a rock
    /// surface, the death, unstuck and HUD panels, and a bow, arrows and a spear. Build it, change what a
    /// case needs, then Start() runs the first frame (the installers) and creates the panels.
    /// </summary>
    public class Scene
    {
        /// <summary>
        /// These ids are given to CreatePanel in Start, and callers use them to fetch the same
        /// panels from UiSceneManager.
        /// </summary>
        public const int DEATH_PANEL_ID = 2;
        public const int UNSTUCK_PANEL_ID = 3;

        /// <summary>
        /// The scene container is built on this project container, and the player's container is
        /// reached through it as Project.Player.
        /// </summary>
        public readonly ProjectContainer Project = new();
        public readonly SceneContainer Container;
        /// <summary>
        /// Start binds the scene container as ISceneContainer here, then installs the combat
        /// installer.
        /// </summary>
        public readonly DiContainer Zenject = new();
        public readonly CombatSceneInstallerSO CombatInstaller;
        public readonly CombatSceneConfigSO Config;
        public readonly PlayerTargetConfigSO PlayerConfig;
        public readonly TargetObjectConfigSO DummyConfig;
        public readonly AnimationEventDefinitionSO AttackEvent;
        /// <summary>
        /// Assets is an inactive root under which every prefab template is created.
        /// </summary>
        public readonly GameObject Assets, Player, Dummy, Terrain, Rock, DeathPanel, UnstuckPanel;
        public readonly Transform CameraHolder, DeathCameraPos, Arms;
        public readonly Camera Camera;
        public readonly TargetObjectInstaller DummyInstaller;
        /// <summary>
        /// These are two separate Actions components on the dummy, told apart only by reference and
        /// wired to the installer's on-hit and on-die slots.
        /// </summary>
        public readonly Actions DummyOnHit, DummyOnDie;
        public readonly ItemCategorySO BowsCategory, ArrowCategory;
        public readonly ToolItem Bow, Arrow, Spear;
        public readonly EquipmentSlotDefinitionSO HandSlot, QuiverSlot;
        public readonly WaypointDefinitionSO RespawnWaypoint, UnstuckNear, UnstuckFar;
        public readonly UnstuckUIControllerSchemeSO UnstuckScheme;
        public readonly DeathUIControllerSchemeSO DeathScheme;
        public readonly StatisticsConfigSO DummyStatistics;
        /// <summary>
        /// This is the select sound that the unstuck scheme's SFX collection uses.
        /// </summary>
        public readonly Event SelectSfx = new() { Name = "Select" };

        public Scene()
        {
            PlayerLoop.Reset();
            Container = new SceneContainer(Project);
            Assets = new GameObject("Assets");
            // Assets is deactivated before any Prefab call, because the templates created under it
            // depend on this root being inactive.
            Assets.SetActive(false);

            AttackEvent = Asset<AnimationEventDefinitionSO>("Attack");
            HandSlot = Asset<EquipmentSlotDefinitionSO>("Hand");
            QuiverSlot = Asset<EquipmentSlotDefinitionSO>("Quiver");
            BowsCategory = Asset<ItemCategorySO>("Bows");
            ArrowCategory = Asset<ItemCategorySO>("Arrows");
            // The hit mask sets bit 0 (the Default layer, where the rock stays), the terrain
            // layer's bit and the target layer's bit. Every animation is built by Animation. Only
            // Attack and Aim_Shoot carry the attack event, at half their length. Only Aim_Loop
            // loops. The bows category is the only two-handed category.
            Config = Asset<CombatSceneConfigSO>("Combat_Scene_Config")
                .Set("_hitLayers", (LayerMask)((1 << 0) | (1 << (int)LayerId.Terrain) | (1 << CombatSceneConfigSO.TARGET_LAYER_ID)))
                .Set("_shootableForce", 20f)
                .Set("_attackAnimEvent", AttackEvent)
                .Set("_attackAnimDefinition", Animation<AnimationActionSO>("Attack", 0.4f, false, AttackEvent))
                .Set("_deathAnimationDefinition", Animation<AnimationActionSO>("Death", 1f))
                .Set("_aimStartAnimationDefinition", Animation<AnimationActionSO>("Aim_Start", 0.3f))
                .Set("_aimLoopAnimationDefinition", Animation<AnimationActionSO>("Aim_Loop", 1f, true))
                .Set("_aimCancelAnimationDefinition", Animation<AnimationActionSO>("Aim_Cancel", 0.2f))
                .Set("_aimShootAnimationDefinition", Animation<AnimationActionSO>("Aim_Shoot", 0.3f, false, AttackEvent))
                .Set("_reloadAnimationDefinition", Animation<AnimationActionSO>("Reload", 0.5f))
                .Set("_bloodEffects", new[] { Blood("Blood_A"), Blood("Blood_B") })
                .Set("_playerLowHealthSfxEvent", new Event { Name = "Low_Health" })
                .Set("_fleshSurfaceSwitch", new AK.Wwise.Switch { Group = "Surface", Name = "Flesh" })
                .Set("_characterHitSfxEvent", new Event { Name = "Character_Hit" })
                .Set("_characterDeathSfxEvent", new Event { Name = "Character_Death" })
                .Set("_arrowCategory", ArrowCategory)
                .Set("_bowsCategory", BowsCategory)
                .Set("_twoHandedCategories", new[] { BowsCategory });
            // This installer holds the config and is installed into the Zenject container in
            // Start.
            CombatInstaller = Asset<CombatSceneInstallerSO>("Combat_Scene_Installer").Set("_config", Config);

            // Scene and project managers of the other modules.
            new ScenesProjectManager(Project);
            // The constructed managers are not kept. Later Get and GetElement calls still find
            // them in their containers, so constructing them is enough to register them.
            new SaveProjectManager(Project);
            new CoroutinesSceneManager(Container);
            new SceneAudioManager(Container);
            new InputSceneManager(Container);
            new UiSceneManager(Container);
            new PostProcessingSceneManager(Container);
            new WaypointsSceneManager(Container);
            new RitualsSceneManager(Container);
            new DialoguesSceneManager(Container);
            new DateTimeSceneManager(Container);
            // The pouch template has a Marker child carrying a NavigationObject, and the pouches
            // manager receives the whole template.
            var pouch = Prefab("Pouch");
            Child(pouch, "Marker").AddComponent<NavigationObject>();
            new PouchesSceneManager(Container, pouch);

            Terrain = new GameObject("Terrain") { layer = (int)LayerId.Terrain };
            // The center is at -0.5 and the height is 1, so the top face lies at y = 0. The
            // collider spans -100 to 100 in x and z.
            Terrain.AddComponent<Collider>().Set("center", new Vector3(0, -0.5f, 0)).Set("size", new Vector3(200, 1, 200));
            // The grass area starts at (-100, 0, -100) with size 200 by 200, which matches the
            // terrain collider's footprint.
            var grass = new TerrainSurfaceData().Set("_surfaceSwitch", new AK.Wwise.Switch { Group = "Surface", Name = "Grass" })
                .Set("_hitVfx", new[] { Prefab("Dust") }).Set("_areaMin", new Vector3(-100, 0, -100)).Set("_areaSize", new Vector3(200, 0, 200));
            new TerrainSceneManager(Container, Terrain.AddComponent<UnityEngine.Terrain>(),
                Asset<TerrainSceneConfigSO>("Terrain_Config").Set("_hitEvent", new Event { Name = "Hit" }).Set("_surfaces", new[] { grass }));

            Rock = new GameObject("Rock");
            // The rock's layer is left at 0, which the combat hit mask includes.
            Rock.transform.position = new Vector3(-3, 1, 2);
            Rock.AddComponent<Collider>();
            // The stone surface config has sticking projectiles turned on, with its own surface
            // switch and a sparks effect.
            Rock.AddComponent<Surface>().Set("_config", Asset<SurfaceConfigSO>("Stone").Set("_stickProjectiles", true)
                .Set("_surfaceSwitch", new AK.Wwise.Switch { Group = "Surface", Name = "Stone" }).Set("_hitVfx", new[] { Prefab("Sparks") }));

            // The player: camera holder with the virtual and main cameras and the arms, its body limb.
            Player = new GameObject("Player") { tag = "Player" };
            // The player stays inactive until Start activates it just before the frame that runs
            // its installers, so every component added below is in place by then.
            Player.SetActive(false);
            // The camera holder sits 1.6 m above the player's origin. The virtual camera, main
            // camera and arms hang under it.
            CameraHolder = Child(Player, "Camera_Holder", new Vector3(0, 1.6f, 0)).transform;
            Child(CameraHolder.gameObject, "Virtual_Camera").AddComponent<Cinemachine.CinemachineVirtualCamera>();
            var mainCamera = Child(CameraHolder.gameObject, "Main_Camera");
            mainCamera.tag = "MainCamera";
            Camera = mainCamera.AddComponent<Camera>();
            Arms = Child(CameraHolder.gameObject, "Arms").transform;
            // This animator on the arms is the one given to the player's AnimatorObjectManager.
            var animator = Arms.gameObject.AddComponent<UnityEngine.Animator>();
            // The hand is offset right, down and forward from the arms, and is given to
            // EquipmentPlayerManager together with the hand and quiver slots.
            var hand = Child(Arms.gameObject, "Hand", new Vector3(0.2f, -0.2f, 0.3f)).transform;
            // The death camera position is low and behind the player. TransformReparent uses it as
            // the camera holder's new parent, and the target installer also receives it.
            DeathCameraPos = Child(Player, "Death_Camera_Pos", new Vector3(0, 0.3f, -0.5f)).transform;
            Limb(Player, "Body", new Vector3(0, 1, 0), new Vector3(0.8f, 2, 0.8f), 1f);
            // The character controller has the same center and size as the Body limb, which is 0.8
            // m wide and 2 m tall and centered 1 m up.
            Player.AddComponent<CharacterController>().Set("center", new Vector3(0, 1, 0)).Set("size", new Vector3(0.8f, 2, 0.8f));
            Player.AddComponent<TransformReparent>().Set("_target", CameraHolder).Set("_newParent", DeathCameraPos);
            // The player's statistics are health 100, resistance 0, attack damage 20 and attack
            // range 3.
            Player.AddComponent<StatisticsObjectInstaller>().Set("_config", Statistics(100, 0, 20, 3));
            // The callback runs when the installer's Install runs, during the first frame after
            // activation, and constructs each manager on the player's own container.
            Player.AddComponent<ModulesInstaller>().Installing = p_container =>
            {
                new AnimatorObjectManager(p_container, animator);
                new MovementPlayerManager(p_container, CameraHolder);
                new InventoryObjectManager(p_container);
                new EquipmentPlayerManager(p_container, HandSlot, QuiverSlot, hand);
                new InteractionPlayerManager(p_container);
                new ConstructionPlayerManager(p_container);
                new ProductionObjectManager(p_container);
                new WorkStationUserPlayerManager(p_container);
                new LargeResourcePlayerManager(p_container);
            };
            // The attacker's default damage is 5.
            Player.AddComponent<AttackerObjectInstaller>().Set("_config", Asset<AttackerObjectConfigSO>("Attacker_Object_Config").Set("_defaultDamage", 5f));
            // The respawn waypoint's cached world position is (10, 0, 10), which is where the
            // respawn case reads the player's position.
            RespawnWaypoint = Asset<WaypointDefinitionSO>("Respawn").Set("CacheWorldPosition", new Vector3(10, 0, 10));
            // The player's layer mask covers only the terrain layer, unlike the combat hit mask.
            PlayerConfig = Asset<PlayerTargetConfigSO>("Target_Player_Config")
                .Set("_respawnWaypoint", RespawnWaypoint)
                .Set("_deathAnimation", Animation<AnimationDataSO>("Player_Death", 1f))
                .Set("_wakeUpAnimation", Animation<AnimationDataSO>("Wake_Up", 1f))
                .Set("_idleHandAnimation", Animation<AnimationDataSO>("Idle_Hand", 1f))
                .Set("_unconsciousnessTimeInHours", (byte)8)
                .Set("_layerMask", (LayerMask)(1 << (int)LayerId.Terrain))
                .Set("_deathPouchNavigationDefinition", Asset<NavigationObjectDefinitionSO>("Death_Pouch"));
            Player.AddComponent<TargetObjectInstaller>().Set("_config", PlayerConfig).Set("_deathCameraPos", DeathCameraPos);
            // The camera manager is registered on the scene container with the main camera and the
            // camera holder.
            new CameraSceneManager(Container, Camera, CameraHolder);

            // The target dummy: limbs with definitions, on-hit and on-die actions, loot.
            Dummy = new GameObject("Dummy");
            Dummy.transform.position = new Vector3(0, 0, 2);
            // The dummy also stays inactive until Start, for the same reason as the player.
            Dummy.SetActive(false);
            Dummy.AddComponent<Character>();
            // The limb modifiers are 2 for the head, 1 for the torso and 0.5 for the left arm. The
            // heights are measured from the dummy's origin at ground level.
            Limb(Dummy, "Head", new Vector3(0, 1.85f, 0), new Vector3(0.3f, 0.3f, 0.3f), 2f);
            Limb(Dummy, "Torso", new Vector3(0, 1.3f, 0), new Vector3(0.5f, 0.7f, 0.4f), 1f);
            Limb(Dummy, "Left_Arm", new Vector3(-0.4f, 1.3f, 0), new Vector3(0.2f, 0.6f, 0.2f), 0.5f);
            DummyOnHit = Dummy.AddComponent<Actions>();
            DummyOnDie = Dummy.AddComponent<Actions>();
            // The dummy's statistics are health 60 and resistance 0.25, with attack damage and
            // range left at their default of 0.
            DummyStatistics = Statistics(60, 0.25f);
            Dummy.AddComponent<StatisticsObjectInstaller>().Set("_config", DummyStatistics);
            // The dummy's only module manager is the lootable one.
            Dummy.AddComponent<ModulesInstaller>().Installing = p_container => new LootableObjectManager(p_container);
            DummyConfig = Asset<TargetObjectConfigSO>("Target_Object_Config")
                .Set("_characterTypeSwitch", new AK.Wwise.Switch { Group = "Character", Name = "Dummy" });
            // The installer is kept so that DummyContainer can read the container it created.
            DummyInstaller = Dummy.AddComponent<TargetObjectInstaller>().Set("_config", DummyConfig)
                .Set("_onHitActions", DummyOnHit).Set("_onDieActions", DummyOnDie);

            // Weapons: a bow with arrows for the quiver, and a throwable spear.
            Bow = new ToolItem("Bow", BowsCategory) { CanAim = true, AimType = AimType.Shoot, EquippableData = new EquippableData(Prefab("Bow")) };
            // The arrow's tip is at -0.5 on the local y axis and the spear's at +0.5, so their
            // check and penetration points lie on opposite sides of the origin.
            Arrow = new ToolItem("Arrow", ArrowCategory) { EquippableData = new EquippableData(ProjectilePrefab<ArrowProjectile>("Arrow", -0.5f)) };
            Spear = new ToolItem("Spear") { CanAim = true, AimType = AimType.Throw, EquippableData = new EquippableData(ProjectilePrefab<SpearProjectile>("Spear", 0.5f)) };

            // Panels: roots with the named buttons that the controllers look up.
            DeathScheme = Asset<DeathUIControllerSchemeSO>("Death_Controller_Scheme")
                .Set("_respawnButtonSFX", new Event { Name = "Respawn_Button" }).Set("_mainMenuButtonSFX", new Event { Name = "Main_Menu_Button" });
            // The root is named like DeathUIElement.Panel_DeathUI. The controller looks up the two
            // buttons under it by the names Btn_Respawn and Btn_MainMenu.
            DeathPanel = new GameObject("Panel_DeathUI");
            Child(DeathPanel, "Btn_Respawn").AddComponent<UnityEngine.UI.Button>();
            Child(DeathPanel, "Btn_MainMenu").AddComponent<UnityEngine.UI.Button>();
            // The near unstuck waypoint is at (-20, 0, 5) and the far one at (50, 0, 50). The
            // scheme lists them with Far first.
            UnstuckNear = Asset<WaypointDefinitionSO>("Unstuck_Near").Set("CacheWorldPosition", new Vector3(-20, 0, 5));
            UnstuckFar = Asset<WaypointDefinitionSO>("Unstuck_Far").Set("CacheWorldPosition", new Vector3(50, 0, 50));
            UnstuckScheme = Asset<UnstuckUIControllerSchemeSO>("Unstuck_Controller_Scheme")
                .Set("_waypointDefinitions", new[] { UnstuckFar, UnstuckNear })
                .Set("_sfxCollection", new UnstuckUISFXCollection { SelectButtonSFX = SelectSfx });
            // The root is named like UnstuckUIPanelElements.Panel_Icon, and its only button child
            // is named Button.
            UnstuckPanel = new GameObject("Panel_Icon");
            Child(UnstuckPanel, "Button").AddComponent<UnityEngine.UI.Button>();
        }

        /// <summary>
        /// This and DummyContainer can be read only after Start, once the installers have run.
        /// </summary>
        public IObjectContainer PlayerContainer => Project.Player;
        public IObjectContainer DummyContainer => DummyInstaller.ObjectContainer;
        public T Get<T>() => Container.GetElement<T>();
        public T OnPlayer<T>() => Project.Player.GetElement<T>();
        public ITarget DummyTarget => DummyContainer.GetElement<ITarget>();
        /// <summary>
        /// The health statistic is looked up by the same id that Statistics gives the Health
        /// definition.
        /// </summary>
        public IExhaustibleStatistic Health(IObjectContainer p_container) =>
            p_container.GetElement<IStatisticsObjectManager>().GetExhaustibleStatistic(new UintID(196619u));
        /// <summary>
        /// The names are the ones passed to Limb: Head, Torso and Left_Arm.
        /// </summary>
        public TargetLimbTrigger DummyLimb(string p_name) => Dummy.transform.Find(p_name).GetComponent<TargetLimbTrigger>();

        /// <summary>
        /// The scene loads: the Zenject scene context installs the combat bindings, the objects become
        /// active and the first frame runs their installers, then the UI builds its panels.
        /// </summary>
        public Scene Start()
        {
            // The scene container is bound first, so the binding already exists when the combat
            // installer runs.
            Zenject.BindInstance<ISceneContainer>(Container);
            Zenject.Install(CombatInstaller);
            Player.SetActive(true);
            Dummy.SetActive(true);
            // The objects are activated before this frame, which is the frame that runs their
            // installers.
            PlayerLoop.RunFrame();
            // The panels are built only after that frame, once the managers exist.
            var ui = Get<UiSceneManager>();
            // The HUD gets panel data with an empty list of element references.
            var hudData = new PanelControllerBaseData(Container, new PanelReferences(new PanelElementReferences[0]));
            ui.AddPanel(new HUDPanelController(ref hudData), PanelController.PauseMenuPanelId, true);
            // The death and unstuck panels are created hidden from the roots built in the
            // constructor, under the ids that callers use to fetch them.
            ui.CreatePanel(DeathScheme, DEATH_PANEL_ID, false, DeathPanel);
            ui.CreatePanel(UnstuckScheme, UNSTUCK_PANEL_ID, false, UnstuckPanel);
            // StartPanels is called once all three panels have been added.
            ui.StartPanels();
            // Start returns the scene so that it can be chained as new Scene().Start().
            return this;
        }

        /// <summary>
        /// Puts the stack in the inventory and equips it, as the player picking a hotbar slot does.
        /// </summary>
        public ItemStack Equip(Item p_item, int p_amount, EquipmentSlotDefinitionSO p_slot)
        {
            // Add returns the inventory stack, and that stack, not the bare item, is what gets
            // equipped.
            var stack = OnPlayer<InventoryObjectManager>().Add(p_item, p_amount);
            OnPlayer<EquipmentPlayerManager>().Equip(stack, p_slot);
            return stack;
        }

        /// <summary>
        /// The host's input: the attack button plays the attack animation, whose event swings.
        /// </summary>
        public void Swing() => OnPlayer<IAnimatorObjectManager>().Play(Config.AttackAnimDefinition);

        /// <summary>
        /// This sets the held state of the aim action. Program releases it by passing false after
        /// each shot.
        /// </summary>
        public void HoldAim(bool p_held) => Get<InputSceneManager>().GameplayInputLayout.CombatAim.Action.SetPressed(p_held);

        /// <summary>
        /// This performs the aim-shoot action once per call.
        /// </summary>
        public void PressAimShoot() => Get<InputSceneManager>().GameplayInputLayout.CombatAimShoot.Perform();

        private T Asset<T>(string p_name) where T : ScriptableObject
        {
            var asset = ScriptableObject.CreateInstance<T>();
            asset.name = p_name;
            return asset;
        }

        /// <summary>
        /// Without an event the animation gets an empty events array; with one it gets a single
        /// entry at normalized time 0.5. For example, for the 0.4 s attack animation the event
        /// falls at 0.2 s.
        /// </summary>
        private T Animation<T>(string p_name, float p_length, bool p_loop = false, AnimationEventDefinitionSO p_event = null) where T : AnimationDataSO =>
            Asset<T>(p_name).Set("_length", p_length).Set("_loop", p_loop).Set("_events", p_event == null
                ? new AnimationEventEntry[0]
                : new[] { new AnimationEventEntry { Definition = p_event, NormalizedTime = 0.5f } });

        /// <summary>
        /// Attack damage and range default to 0, as the dummy's statistics rely on.
        /// </summary>
        private StatisticsConfigSO Statistics(float p_health, float p_resistance, float p_damage = 0, float p_range = 0)
        {
            // Each statistic asset is named after its id.
            StatisticDefinitionSO Stat(uint p_id, float p_value) => Asset<StatisticDefinitionSO>(p_id.ToString()).Set("_id", p_id).Set("_baseValue", p_value);
            // The Health definition's max and initial values are both p_health, so every object
            // starts at full health.
            return Asset<StatisticsConfigSO>("Statistics").Set("StatisticsData", new[]
                {
                    Stat(CombatSceneConfigSO.RESISTANCE_STAT_ID, p_resistance),
                    Stat(CombatSceneConfigSO.ATTACK_DAMAGE_STAT_ID, p_damage),
                    Stat(CombatSceneConfigSO.ATTACK_RANGE_STAT_ID, p_range)
                })
                .Set("ExhaustibleStatisticsData", new[]
                {
                    Asset<ExhaustibleStatisticDefinitionSO>("Health").Set("_id", 196619u).Set("_maxValue", p_health).Set("_initialValue", p_health)
                });
        }

        /// <summary>
        /// The child is parented with worldPositionStays set to false and then given its local
        /// position, so p_localPosition is relative to the parent and defaults to zero.
        /// </summary>
        private static GameObject Child(GameObject p_parent, string p_name, Vector3 p_localPosition = default)
        {
            var child = new GameObject(p_name);
            child.transform.SetParent(p_parent.transform, false);
            child.transform.localPosition = p_localPosition;
            return child;
        }

        /// <summary>
        /// Each limb gets a collider of the given size and a TargetLimbTrigger whose definition
        /// asset is named after the limb with _Definition appended.
        /// </summary>
        private void Limb(GameObject p_target, string p_name, Vector3 p_position, Vector3 p_size, float p_modifier)
        {
            var limb = Child(p_target, p_name, p_position);
            limb.AddComponent<Collider>().Set("size", p_size);
            limb.AddComponent<TargetLimbTrigger>().Set("_definition", Asset<TargetLimbDefinitionSO>(p_name + "_Definition").Set("_modifier", p_modifier));
        }

        /// <summary>
        /// A prefab: a template under the inactive asset root, so it never runs until it is instantiated.
        /// </summary>
        private GameObject Prefab(string p_name) => Child(Assets, p_name);

        /// <summary>
        /// A blood prefab is a template carrying BFX_BloodSettings; the config lists two of them.
        /// </summary>
        private GameObject Blood(string p_name)
        {
            var prefab = Prefab(p_name);
            prefab.AddComponent<BFX_BloodSettings>();
            return prefab;
        }

        /// <summary>
        /// A projectile prefab whose tip (check point) and penetration point lie along its flight axis.
        /// </summary>
        private GameObject ProjectilePrefab<T>(string p_name, float p_tip) where T : Projectile
        {
            // The projectile prefab has a 5 cm collider and a pickable installer with a scheme
            // named after it. The check point sits at p_tip on local y and the penetration point
            // at 0.8 of that. For example, the spear's check point is at 0.5 and its penetration
            // point at 0.4, while the arrow's are at -0.5 and -0.4. The prefab's own trail
            // renderer is handed over, and the check distance is 0.5.
            var prefab = Prefab(p_name);
            prefab.AddComponent<Collider>().Set("size", new Vector3(0.05f, 0.05f, 0.05f));
            var pickable = prefab.AddComponent<PickableObjectInstaller>().Set("_itemScheme", Asset<ItemSchemeSO>(p_name + "_Scheme"));
            prefab.AddComponent<T>()
                .Set("_checkTransform", Child(prefab, "Check", new Vector3(0, p_tip, 0)).transform)
                .Set("_penetrationPoint", Child(prefab, "Penetration", new Vector3(0, p_tip * 0.8f, 0)).transform)
                .Set("_pickableInstaller", pickable)
                .Set("_trailRenderer", prefab.AddComponent<TrailRenderer>())
                .Set("_checkDistance", 0.5f);
            return prefab;
        }
    }
}
