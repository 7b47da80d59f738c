// Replacement of the game's visualization modules (ElleLia.VF.Visualization: camera, post-processing, vfx): camera-holder resets, post-process entries queued by publisher, timed vfx spawns.
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Visualization.Data;
using UnityEngine;

namespace ElleLia.VF.Visualization.Data
{
    /// <summary>Shared fields of a post-processing request; Publisher identifies who asked for it.</summary>
    public abstract class PostProcessParams
    {
        public bool Override { get; set; }
        public DG.Tweening.Ease Ease { get; set; }
        public float Duration { get; set; }
        public float Intensity { get; set; }
        public object Publisher { get; set; }
    }

    public class VignetteParams : PostProcessParams
    {
        public Color Color { get; set; }
    }

    public class ChromaticAberrationParams : PostProcessParams { }
}

namespace ElleLia.VF.Visualization.Logic
{
    public static class VfxExtensions
    {
        public static void SpawnVfx(this GameObject p_prefab, Vector3 p_position, Vector3 p_direction, float p_lifetime)
        {
            var vfx = Object.Instantiate(p_prefab, p_position, Quaternion.LookRotation(p_direction));
            Object.Destroy(vfx, p_lifetime);
        }
    }

    public interface ICameraSceneManager
    {
        Camera Camera { get; }
        void ResetCameraHolderPosition();
        void ResetCameraHolderRotation();
    }

    /// <summary>Keeps the camera holder's local pose at construction and puts it back on reset.</summary>
    public class CameraSceneManager : LogicManager<ISceneContainer>, ICameraSceneManager
    {
        private readonly Transform _cameraHolder;
        private readonly Vector3 _holderPosition;
        private readonly Quaternion _holderRotation;

        public Camera Camera { get; }

        public CameraSceneManager(ISceneContainer p_container, Camera p_camera, Transform p_cameraHolder) : base(p_container)
        {
            Camera = p_camera;
            _cameraHolder = p_cameraHolder;
            _holderPosition = p_cameraHolder.localPosition;
            _holderRotation = p_cameraHolder.localRotation;
        }

        public void ResetCameraHolderPosition() => _cameraHolder.localPosition = _holderPosition;

        public void ResetCameraHolderRotation() => _cameraHolder.localRotation = _holderRotation;
    }

    public interface IPostProcessingSceneManager
    {
        void SetOrEnqueueVignette(VignetteParams p_params);
        void SetOrEnqueueChromaticAberration(ChromaticAberrationParams p_params);
        void ResetOrDequeueVignette(object p_publisher);
        void ResetOrDequeueChromaticAberration(object p_publisher);
    }

    /// <summary>Per effect, the first entry is applied and the others wait behind it in order.</summary>
    public class PostProcessingSceneManager : LogicManager<ISceneContainer>, IPostProcessingSceneManager
    {
        private readonly List<VignetteParams> _vignettes = new();
        private readonly List<ChromaticAberrationParams> _aberrations = new();

        public VignetteParams ActiveVignette => _vignettes.Count > 0 ? _vignettes[0] : null;
        public ChromaticAberrationParams ActiveChromaticAberration => _aberrations.Count > 0 ? _aberrations[0] : null;

        public PostProcessingSceneManager(ISceneContainer p_container) : base(p_container) { }

        public void SetOrEnqueueVignette(VignetteParams p_params) => _vignettes.Add(p_params);

        public void SetOrEnqueueChromaticAberration(ChromaticAberrationParams p_params) => _aberrations.Add(p_params);

        public void ResetOrDequeueVignette(object p_publisher) => _vignettes.RemoveAll(p => p.Publisher == p_publisher);

        public void ResetOrDequeueChromaticAberration(object p_publisher) => _aberrations.RemoveAll(p => p.Publisher == p_publisher);
    }
}
