/*
 * Base class for thrown and shot items that move by their own step in FixedUpdate. Launch arms the
 * projectile and tests for an immediate hit; after that, each step applies gravity, moves and
 * rotates it, and raycasts ahead along its velocity. A hit snaps the penetration point onto the
 * hit point, raises OnHit, fades the trail and calls OnHitted, and then updates stop. Subclasses
 * shape the flight through OnInitialize, OnLaunched, OnUpdated and PostUpdated.
 */
using System;
using System.Collections;
using ElleLia.VF.Combat.Data;
using ElleLia.VF.Extraction.Logic;
using ElleLia.VF.Items.Data;
using UnityEngine;

namespace ElleLia.VF.Combat.Logic
{
    public abstract class Projectile : MonoBehaviour
    {
        [SerializeField] protected Transform _checkTransform;
        [SerializeField] protected Transform _penetrationPoint;
        [SerializeField] protected PickableObjectInstaller _pickableInstaller;
        [SerializeField] protected ProjectileSize _size = ProjectileSize.Medium;
        [SerializeField, Range(1, 10)] protected float _gravityAcceleration = 9.8f;
        [SerializeField] protected float _checkDistance = 0.3f;
        [SerializeField] protected float _penetrationSize = 0.25f;
        [SerializeField] protected TrailRenderer _trailRenderer;
        
        /// <summary>
        /// Set when the launch itself hit, so no velocity was ever assigned.
        /// </summary>
        protected bool _isInstant;
        protected Quaternion _forward;
        protected Vector3 _velocity;
        private bool _isInitialized;
        private bool _isHit;
        private float _damage;
        private LayerMask _collisionMask;
        private Coroutine _disposeTrailCoroutine;

        public ProjectileSize Size => _size;
        public bool IsHit => _isHit;
        public float Damage => _damage;
        public ItemSchemeSO PickableItemScheme => _pickableInstaller.Data.ItemScheme;
        public Transform PenetrationPoint => _penetrationPoint;

        public event Action<Projectile, RaycastHit> OnHit;
        
        protected virtual void Awake()
        {
            OnInitialize();
            // A trigger collider produces no physical contacts; hits here come from the raycast.
            GetComponent<Collider>().isTrigger = true;
            _trailRenderer.enabled = false;
        }

        protected virtual void OnDestroy()
        {
            if (_disposeTrailCoroutine != null)
            {
                StopCoroutine(_disposeTrailCoroutine);
            }
        }

        protected void FixedUpdate()
        {
            // Runs only between Launch and the first hit: before Launch _isInitialized is false,
            // and after a hit _isHit is true.
            if (_isHit || !_isInitialized)
            {
                return;
            }

            UpdateGravity();
            OnUpdated();
            if (CheckCollision(_velocity))
            {
               Hit();
            }
            PostUpdated();
        }

        private void UpdateGravity()
        {
            // Example: gravity 9.8 with a 0.02 s fixed step takes 0.196 off the vertical speed on
            // each step.
            _velocity.y -= _gravityAcceleration * Time.fixedDeltaTime;
            // LookRotation points the forward axis along the velocity, and _forward then turns the
            // model to its own axis.
            transform.rotation = Quaternion.LookRotation(_velocity) * _forward;
            transform.position += _velocity * Time.fixedDeltaTime;
        }

        public void Launch(float p_shootPower, float p_damage, LayerMask p_collisionMask)
        {
            // One launch per instance: a second call, or a call after a hit, does nothing.
            if (_isHit || _isInitialized) return;
            _trailRenderer.enabled = true;
            _trailRenderer.emitting = true;
            _collisionMask = p_collisionMask;
            _isInitialized = true;
            _damage = p_damage;
            gameObject.layer = CombatSceneConfigSO.PROJECTILE_LAYER_ID;
            Vector3 force = transform.up * p_shootPower;
            if (_pickableInstaller != null) _pickableInstaller.Manager.BlockInteraction = true;
            OnLaunched(p_shootPower, p_damage, ref force);
            // This first raycast uses the launch force as its direction, so a target within
            // _checkDistance at launch is hit before any movement.
            if (CheckCollision(force))
            {
                _isInstant = true;
                Hit();
                return;
            }

            _velocity = force;
        }

        private void Hit()
        {
            // The trail shrinks to 0.2 s, and the coroutine disables the renderer after that same
            // time.
            _trailRenderer.time = 0.2f;
            _trailRenderer.emitting = false;
            _disposeTrailCoroutine = StartCoroutine(nameof(DisposeTrailRenderer), this);
            OnHitted();
        }

        private bool CheckCollision(Vector3 p_direction)
        {
            Debug.DrawRay(_checkTransform.position, p_direction.normalized * _checkDistance, Color.blue, 120);
            if (Physics.Raycast(_checkTransform.position, p_direction.normalized, out var hitInfo, _checkDistance, _collisionMask))
            {
                // A target installer on the default layer is no hit: the projectile flies on.
                if (hitInfo.collider.gameObject.GetComponent<TargetObjectInstaller>() && hitInfo.collider.gameObject.layer == 0) return false;
                // Penetrate runs before HandleHit, so OnHit listeners already see the projectile
                // moved to the hit point.
                Penetrate(hitInfo.point, p_direction);
                HandleHit(hitInfo);
                return true;
            }

            return false;
        }

        private void HandleHit(RaycastHit p_hitInfo)
        {
            // Guards against a second hit; once _isHit is set, both FixedUpdate and Launch stop
            // acting on this instance.
            if (_isHit || !_isInitialized) return;
            _isHit = true;
            _isInitialized = false;

            // Releases the interaction block set at launch, so interaction is possible again once
            // the projectile has landed.
            if (_pickableInstaller != null) _pickableInstaller.Manager.BlockInteraction = false;
            Debug.Log($"Projectile Hit: {p_hitInfo.transform.name}");
            OnHit?.Invoke(this, p_hitInfo);
        }

        public void ResetGameObjectLayer()
        {
            if (_pickableInstaller == null) return;
            //Pickable Layer
            var layerId = _size <= ProjectileSize.Medium ? 18 : 7;
            gameObject.layer = layerId;
            
            //Small and Medium are on Layer 18
            //Large is on Layer 7
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.layer = layerId;
            }
        }

        protected virtual void Penetrate(Vector3 p_position, Vector3 p_direction)
        {
            // Example: a hit at z 5.2 with the penetration point at z 5.0 moves the whole
            // projectile 0.2 forward.
            var offset = p_position - _penetrationPoint.position;
            transform.position += offset;
        }

        private IEnumerator DisposeTrailRenderer()
        {
            yield return new WaitForSeconds(_trailRenderer.time);
            _trailRenderer.enabled = false;
            _disposeTrailCoroutine = null;
        }

        protected virtual void OnInitialize()
        {
            
        }

        protected virtual void OnHitted()
        {
            
        }

        protected virtual void OnLaunched(float p_shootPower, float p_damage, ref Vector3 p_force)
        {
            
        }

        protected virtual void PostUpdated()
        {
            
        }

        protected virtual void OnUpdated()
        {
            
        }
    }
}
