// Replacement of the game's terrain, surfaces and waypoints modules (ElleLia.VF.Terrain.*): surface data by terrain area, surface configs, cached waypoint positions.
using System;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Terrain.Data;
using ElleLia.VF.Terrain.Waypoints.Data;
using UnityEngine;

namespace ElleLia.VF.Terrain.Data
{
    /// <summary>A terrain layer: its surface and the area it covers (x/z, relative to the terrain's position).</summary>
    [Serializable]
    public class TerrainSurfaceData
    {
        [SerializeField] private AK.Wwise.Switch _surfaceSwitch;
        [SerializeField] private GameObject[] _hitVfx = Array.Empty<GameObject>();
        [SerializeField] private Vector3 _areaMin;
        [SerializeField] private Vector3 _areaSize = new Vector3(1000f, 0f, 1000f);

        public AK.Wwise.Switch SurfaceSwitch => _surfaceSwitch;

        public GameObject GetRandomHitVfx() => VfxPicker.Pick(_hitVfx);

        internal bool Covers(Vector3 p_local) =>
            p_local.x >= _areaMin.x && p_local.x <= _areaMin.x + _areaSize.x &&
            p_local.z >= _areaMin.z && p_local.z <= _areaMin.z + _areaSize.z;
    }

    public class SurfaceConfigSO : ScriptableObject
    {
        [SerializeField] private AK.Wwise.Switch _surfaceSwitch;
        [SerializeField] private bool _stickProjectiles;
        [SerializeField] private GameObject[] _hitVfx;

        public AK.Wwise.Switch SurfaceSwitch => _surfaceSwitch;
        public bool StickProjectiles => _stickProjectiles;

        public GameObject GetRandomHitVfx() => VfxPicker.Pick(_hitVfx);
    }

    public class TerrainSceneConfigSO : ScriptableObject
    {
        [SerializeField] private AK.Wwise.Event _hitEvent;
        [SerializeField] private TerrainSurfaceData[] _surfaces;

        public AK.Wwise.Event HitEvent => _hitEvent;
        internal TerrainSurfaceData[] Surfaces => _surfaces;
    }

    internal static class VfxPicker
    {
        private static readonly System.Random _random = new();

        public static GameObject Pick(GameObject[] p_vfx) =>
            p_vfx == null || p_vfx.Length == 0 ? null : p_vfx[_random.Next(p_vfx.Length)];
    }
}

namespace ElleLia.VF.Terrain.Logic
{
    public interface ITerrainSceneManager
    {
        TerrainSceneConfigSO Config { get; }
        UnityEngine.Terrain MainTerrain { get; }
        TerrainSurfaceData GetSurfaceDataFromTerrainPoint(Vector3 p_point);
    }

    public class TerrainSceneManager : LogicManager<ISceneContainer>, ITerrainSceneManager
    {
        public TerrainSceneConfigSO Config { get; }
        public UnityEngine.Terrain MainTerrain { get; }

        public TerrainSceneManager(ISceneContainer p_container, UnityEngine.Terrain p_mainTerrain, TerrainSceneConfigSO p_config)
            : base(p_container)
        {
            MainTerrain = p_mainTerrain;
            Config = p_config;
        }

        public TerrainSurfaceData GetSurfaceDataFromTerrainPoint(Vector3 p_point)
        {
            if (!MainTerrain || Config == null || Config.Surfaces == null)
                return null;
            var local = p_point - MainTerrain.transform.position;
            foreach (var surface in Config.Surfaces)
                if (surface != null && surface.Covers(local))
                    return surface;
            return null;
        }
    }

    public class Surface : MonoBehaviour
    {
        [SerializeField] private SurfaceConfigSO _config;

        public SurfaceConfigSO Config => _config;
    }
}

namespace ElleLia.VF.Terrain.Waypoints.Data
{
    public class WaypointDefinitionSO : ScriptableObject
    {
        [field: SerializeField] public Vector3 CacheWorldPosition { get; private set; }
    }
}

namespace ElleLia.VF.Terrain.Waypoints.Logic
{
    public interface IWaypointsSceneManager
    {
        Vector3 GetWaypointPosition(WaypointDefinitionSO p_waypoint);
    }

    public class WaypointsSceneManager : LogicManager<ISceneContainer>, IWaypointsSceneManager
    {
        public WaypointsSceneManager(ISceneContainer p_container) : base(p_container) { }

        public Vector3 GetWaypointPosition(WaypointDefinitionSO p_waypoint) => p_waypoint.CacheWorldPosition;
    }
}
