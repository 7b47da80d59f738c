// The host's scripted session: frames and input on the scene that Scene builds, printing what the game's own
// events and state report.
using System;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Combat.Presentation;
using ElleLia.VF.Items.Inventory.Pouches.Logic;
using ElleLia.VF.Movement.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace ElleLia.VF.Combat.Example
{
    /// <summary>
    /// Runs the cases in sequence on a single scene, so later cases depend on earlier ones; the
    /// Respawn button case only makes sense after the fall has killed the player.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Start runs the first frame, and that frame runs the installers, so the containers
            // and their elements read below exist only after this call.
            var scene = new Scene().Start();
            var dummyHealth = scene.Health(scene.DummyContainer);
            var playerHealth = scene.Health(scene.PlayerContainer);
            var player = scene.OnPlayer<TargetPlayerManager>();
            // The hit arguments carry a projectile only for ranged hits, and a null one prints as
            // a melee swing. Health is read inside the handler, so the value printed is the one at
            // the moment the event fires.
            scene.DummyTarget.OnHit += (p_target, p_args) =>
                Console.WriteLine($"Dummy hit for {p_args.Damage} (by {(p_args.Projectile ? p_args.Projectile.name : "a melee swing")}): health {dummyHealth.GetValue()}");
            scene.DummyTarget.OnDeath += () => Console.WriteLine("Dummy died");
            player.OnDeath += () => Console.WriteLine("Player died");

            Console.WriteLine("-- The player swings at the dummy");
            scene.Swing();
            // Half a second covers the whole 0.4 s attack animation, whose attack event Scene
            // places at half its length, at 0.2 s.
            PlayerLoop.RunSeconds(0.5f);

            Console.WriteLine("-- The player aims and shoots an arrow");
            // Equip first adds each stack to the inventory and then equips it: the bow goes in the
            // hand slot and three arrows go in the quiver slot.
            scene.Equip(scene.Bow, 1, scene.HandSlot);
            scene.Equip(scene.Arrow, 3, scene.QuiverSlot);
            scene.HoldAim(true);
            PlayerLoop.RunSeconds(0.5f);
            // This is read after 0.5 s of holding aim, which is longer than the 0.3 s aim-start
            // animation.
            Console.WriteLine($"Aiming: {scene.OnPlayer<IAttackerPlayer>().IsAiming}");
            scene.PressAimShoot();
            PlayerLoop.RunSeconds(1f);
            scene.HoldAim(false);
            PlayerLoop.RunSeconds(1f);

            Console.WriteLine("-- The player throws the spear");
            // The spear goes into the same hand slot that the bow used.
            scene.Equip(scene.Spear, 1, scene.HandSlot);
            scene.HoldAim(true);
            PlayerLoop.RunSeconds(0.5f);
            scene.PressAimShoot();
            PlayerLoop.RunSeconds(1f);
            scene.HoldAim(false);
            PlayerLoop.RunSeconds(0.5f);
            Console.WriteLine($"Dummy dead: {scene.DummyTarget.IsDead}, layer {scene.Dummy.layer}");

            Console.WriteLine("-- A fall kills the player");
            scene.OnPlayer<MovementPlayerManager>().Fall(150.4f);
            PlayerLoop.RunSeconds(3f);
            // The death panel is fetched by the same id that Scene.Start created it with.
            Console.WriteLine($"Player health {playerHealth.GetValue()}, death panel open: {scene.Get<ElleLia.Core.UI.Presentation.UiSceneManager>().GetPanel<DeathUIController>(Scene.DEATH_PANEL_ID).IsActive}, pouches: {scene.Get<PouchesSceneManager>().Pouches.Count}");

            Console.WriteLine("-- The death panel's Respawn button");
            // The button is found by the child name that Scene gave it. Invoking onClick runs the
            // listeners that a click would run.
            scene.DeathPanel.transform.Find("Btn_Respawn").GetComponent<Button>().onClick.Invoke();
            PlayerLoop.RunFrame();
            Console.WriteLine($"Player health {playerHealth.GetValue()} at {scene.Player.transform.position}");

            Console.WriteLine("-- The unstuck button");
            // Scene.Start creates this panel hidden, so it is shown before its button is clicked.
            scene.Get<ElleLia.Core.UI.Presentation.UiSceneManager>().GetPanel<UnstuckUIController>(Scene.UNSTUCK_PANEL_ID).ShowHidePanel(true);
            scene.UnstuckPanel.transform.Find("Button").GetComponent<Button>().onClick.Invoke();
            // No frame runs between the click and this print.
            Console.WriteLine($"Player at {scene.Player.transform.position}");
        }
    }
}
