// Replacement of the game's player movement module (ElleLia.VF.Movement): movement state flags and events, set by the host instead of a character controller.
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Helpers;
using ElleLia.VF.Movement.Data;
using UnityEngine;

namespace ElleLia.VF.Movement.Data
{
    public enum MoveSpeed { Walk, Sprint }
}

namespace ElleLia.VF.Movement.Logic
{
    public interface IMovementPlayerManager
    {
        event Action OnJumped;
        event Action<float> OnFall;
        event Action OnLeanZeroed;
        event Action OnGrounded;
        event BoolDelegate CanLean;
        bool IsGrounded { get; }
        bool IsJumping { get; }
        bool IsLeanOut { get; }
        bool DisableComposite { get; set; }
        MoveSpeed Speed { get; }
        Transform CameraHolder { get; }
        CharacterController CharacterController { get; }
        void ToggleFreeze(bool p_freeze);
        void AdjustFootPosition(Vector3 p_position);
        void SetFootPosition(Vector3 p_position);
        void OverrideRotationX(float p_value);
        void OverrideRotationY(float p_value);
        void DisableCrouch();
        void Reset();
    }

    /// <summary>The player's root position is its feet.</summary>
    public class MovementPlayerManager : LogicManager<IObjectContainer>, IMovementPlayerManager
    {
        private CharacterController _characterController;

        public event Action OnJumped;
        public event Action<float> OnFall;
        public event Action OnLeanZeroed;
        public event Action OnGrounded;
        public event BoolDelegate CanLean;

        public bool IsGrounded { get; private set; } = true;
        public bool IsJumping { get; private set; }
        public bool IsLeanOut { get; private set; }
        public bool IsFrozen { get; private set; }
        public bool IsCrouching { get; set; }
        public bool DisableComposite { get; set; }
        public MoveSpeed Speed { get; set; }
        public float RotationX { get; private set; }
        public float RotationY { get; private set; }
        public Transform CameraHolder { get; }

        public CharacterController CharacterController => _characterController
            ? _characterController
            : _characterController = Container.GameObject.GetComponent<CharacterController>();

        public MovementPlayerManager(IObjectContainer p_container, Transform p_cameraHolder) : base(p_container)
        {
            CameraHolder = p_cameraHolder;
        }

        /// <summary>Host: leaves the ground (refused while frozen or airborne).</summary>
        public bool Jump()
        {
            if (IsFrozen || !IsGrounded)
                return false;
            IsGrounded = false;
            IsJumping = true;
            OnJumped?.Invoke();
            return true;
        }

        public void Land()
        {
            IsJumping = false;
            IsGrounded = true;
            OnGrounded?.Invoke();
        }

        public void Fall(float p_damage) => OnFall?.Invoke(p_damage);

        /// <summary>Host: leans out (only when every CanLean member agrees) or back (raises OnLeanZeroed).</summary>
        public bool Lean(bool p_lean)
        {
            if (p_lean)
            {
                if (IsFrozen || !CanLean.InvokeAllMembers())
                    return false;
                IsLeanOut = true;
                return true;
            }
            if (IsLeanOut)
            {
                IsLeanOut = false;
                OnLeanZeroed?.Invoke();
            }
            return true;
        }

        public void ToggleFreeze(bool p_freeze) => IsFrozen = p_freeze;

        public void AdjustFootPosition(Vector3 p_position) => Container.GameObject.transform.position = p_position;

        public void SetFootPosition(Vector3 p_position) => Container.GameObject.transform.position = p_position;

        public void OverrideRotationX(float p_value) => RotationX = p_value;

        public void OverrideRotationY(float p_value) => RotationY = p_value;

        public void DisableCrouch() => IsCrouching = false;

        public void Reset()
        {
            Speed = MoveSpeed.Walk;
            IsJumping = false;
            DisableComposite = false;
        }
    }
}
