/*
 * Hit payloads passed to targets: HitArgs carries the attacker, the damage and an optional
 * projectile and item, and LimbHitArgs adds the raycast hit on a limb. Because these are classes,
 * one instance is shared by every handler it is passed to, so a change to Damage is seen by every
 * later reader.
 */
using ElleLia.Core.Architecture.Data;
using ElleLia.VF.Combat.Logic;
using ElleLia.VF.Items.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Data
{
    public class LimbHitArgs : HitArgs
    {
        public RaycastHit Hit;

        public LimbHitArgs(IObjectContainer p_attacker, RaycastHit p_hit, float p_damage, Projectile p_projectile = null, Item p_attackItem = null) : base(p_attacker, p_damage, p_projectile, p_attackItem)
        {
            Hit = p_hit;
        }
    }
    
    public class HitArgs
    {
        public IObjectContainer Attacker { get; }
        public Projectile Projectile { get; }
        public Item AttackItem { get; }
        public float Damage { get; set; }


        public HitArgs(IObjectContainer p_attacker, float p_damage, Projectile p_projectile, Item p_attackItem)
        {
            this.Attacker = p_attacker;
            this.Projectile = p_projectile;
            this.AttackItem = p_attackItem;
            this.Damage = p_damage;
        }
        
        /// <summary>
        /// Shortcut for hits with neither a projectile nor an item; both stay null.
        /// </summary>
        public HitArgs(IObjectContainer p_attacker, float p_damage)
        {
            this.Attacker = p_attacker;
            this.Projectile = null;
            this.AttackItem = null;
            this.Damage = p_damage;
        }
    }
}
