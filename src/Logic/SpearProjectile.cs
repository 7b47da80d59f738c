/*
 * Spear projectile whose rotation offset points its local up axis along its velocity.
 */
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    public class SpearProjectile : Projectile
    {
        protected override void OnInitialize()
        {
            _forward = Quaternion.Euler(90, 0, 0);
        }
    }
}
