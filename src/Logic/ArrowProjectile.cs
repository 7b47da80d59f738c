/*
 * Arrow whose launch force follows the camera's forward axis rather than its own up axis. During
 * the first _timeToMerge seconds of flight it slides sideways onto the camera's line of sight.
 */
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    public class ArrowProjectile : Projectile
    {
        [SerializeField, Tooltip("In Seconds")] private float _timeToMerge = 0.45f;
        
        private Vector3 _cameraForward;
        private Vector3 _differenceToMerge;
        private float _timer;
        
        protected override void OnInitialize()
        {
            // Turns the model so that its local up axis points against its velocity.
            _forward = Quaternion.Euler(90 + 180, 0, 0);
        }

        /// <summary>
        /// Must run before Launch: until then _cameraForward is zero, and so is the launch force.
        /// </summary>
        public void Setup(Transform p_cameraTransform)
        {
            _cameraForward = p_cameraTransform.forward;
            _timer = _timeToMerge;
            Quaternion viewRotation = Quaternion.Euler(new Vector3(0f, -p_cameraTransform.rotation.eulerAngles.y, 0f));							
            Vector3 diff = this.transform.position - p_cameraTransform.position;
            float x = (viewRotation * diff).x;
            // Only the sideways part is kept: the offset is measured in the camera's yaw-only
            // frame, reduced to x, then turned back to world space along the camera's right axis.
            _differenceToMerge = p_cameraTransform.rotation * new Vector3(x, 0f, 0f);
        }
        
        protected override void OnLaunched(float p_shootPower, float p_damage, ref Vector3 p_force)
        {
            p_force = _cameraForward * (-p_shootPower);
        }

        protected override void PostUpdated()
        {
            if (_timer <= 0) return;

            // PostUpdated runs from FixedUpdate, where Time.deltaTime equals the fixed step. Each
            // step removes min(timer, step)/_timeToMerge of the offset, so with 0.02 s steps and
            // 0.45 s, 22 full steps plus a final 0.01 s step remove exactly all of it.
            var velocity = _differenceToMerge * (Mathf.Min(_timer, Time.deltaTime) / _timeToMerge);
            this.transform.position -= velocity;
            _timer -= Time.deltaTime;
        }
    }
}
