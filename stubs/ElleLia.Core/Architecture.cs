// Replacement of the maker's framework (ElleLia.Core.Architecture): containers, logic managers, object installers, ids and databases.
using System;
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using UnityEngine;
using UObject = UnityEngine.Object;

namespace ElleLia.Core.Architecture.Data
{
    public interface IContainer
    {
        T GetElement<T>(bool p_required = true);
        void AddElement(object p_element);
    }

    public interface IObjectContainer : IContainer
    {
        ISceneContainer Scene { get; }
        GameObject GameObject { get; }
    }

    public interface ISceneContainer : IContainer
    {
        IProjectContainer Project { get; }
        GameObject InstantiatePrefab(GameObject p_prefab);
        GameObject InstantiatePrefab(GameObject p_prefab, Vector3 p_position, Quaternion p_rotation);
    }

    public interface IProjectContainer : IContainer
    {
        IObjectContainer Player { get; }
    }

    /// <summary>Shared element list of the three containers.</summary>
    public abstract class Container : IContainer
    {
        private readonly List<object> _elements = new List<object>();

        internal List<object> Elements => _elements;

        public T GetElement<T>(bool p_required = true)
        {
            for (int i = 0; i < _elements.Count; i++)
            {
                if (_elements[i] is T element)
                    return element;
            }
            if (p_required)
                throw new InvalidOperationException($"Required element {typeof(T).FullName} is missing from {this}.");
            return default;
        }

        public void AddElement(object p_element)
        {
            if (p_element == null)
                throw new ArgumentNullException(nameof(p_element));
            _elements.Add(p_element);
        }
    }

    public class ProjectContainer : Container, IProjectContainer
    {
        public IObjectContainer Player { get; internal set; }

        public override string ToString() => "the project container";
    }

    public class SceneContainer : Container, ISceneContainer
    {
        /// <summary>The last scene container created; object installers register there.</summary>
        public static SceneContainer Active { get; private set; }

        public IProjectContainer Project { get; }

        public SceneContainer(IProjectContainer p_project)
        {
            Project = p_project;
            Active = this;
        }

        public GameObject InstantiatePrefab(GameObject p_prefab)
        {
            return Installed(UObject.Instantiate(p_prefab));
        }

        public GameObject InstantiatePrefab(GameObject p_prefab, Vector3 p_position, Quaternion p_rotation)
        {
            return Installed(UObject.Instantiate(p_prefab, p_position, p_rotation));
        }

        private GameObject Installed(GameObject p_clone)
        {
            foreach (Architecture.Logic.ObjectInstaller installer in p_clone.GetComponentsInChildren<Architecture.Logic.ObjectInstaller>(true))
                Architecture.Logic.ObjectInstaller.InstallObject(installer.gameObject, this);
            return p_clone;
        }

        public override string ToString() => "the scene container";
    }

    public class ObjectContainer : Container, IObjectContainer
    {
        public ISceneContainer Scene { get; }
        public GameObject GameObject { get; }

        public ObjectContainer(ISceneContainer p_scene, GameObject p_gameObject)
        {
            Scene = p_scene;
            GameObject = p_gameObject;
        }

        public override string ToString() => $"the object container of '{(GameObject ? GameObject.name : "?")}'";
    }

    public struct UintID : IEquatable<UintID>
    {
        internal uint Value { get; }

        public UintID(uint p_value)
        {
            Value = p_value;
        }

        public bool Equals(UintID p_other) => Value == p_other.Value;
        public override bool Equals(object p_other) => p_other is UintID other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(UintID p_a, UintID p_b) => p_a.Value == p_b.Value;
        public static bool operator !=(UintID p_a, UintID p_b) => p_a.Value != p_b.Value;
    }

    public enum LayerId
    {
        Terrain = 9,
        TargetLimb = 15,
        WeaponHolder = 20,
    }

    public abstract class DatabaseElementSO : ScriptableObject
    {
        public virtual string ElementName => name;
    }

    public abstract class DatabaseSO<T> : ScriptableObject where T : DatabaseElementSO
    {
        public abstract T[] Elements { get; set; }
    }
}

namespace ElleLia.Core.Architecture.Logic
{
    public interface ILogicManager<TContainer>
    {
        TContainer Container { get; }
        void InitializeElement() { }
        void TickElement() { }
        void DisposeElement() { }
    }

    public abstract class LogicManager<TContainer> : ILogicManager<TContainer> where TContainer : IContainer
    {
        public TContainer Container { get; }

        protected LogicManager(TContainer p_container)
        {
            if (p_container == null)
                throw new ArgumentNullException(nameof(p_container));
            Container = p_container;
            p_container.AddElement(this);
        }
    }

    public class ObjectInstaller : MonoBehaviour
    {
        private bool _ownsContainer;

        public bool Initialized { get; private set; }
        public IObjectContainer ObjectContainer { get; private set; }
        public event Action<ObjectInstaller> OnContainerInstalled;

        /// <summary>Builds the object's container and installs every ObjectInstaller on it (once).</summary>
        internal static void InstallObject(GameObject p_gameObject, ISceneContainer p_scene)
        {
            ObjectInstaller[] installers = p_gameObject.GetComponents<ObjectInstaller>();
            if (installers.Length == 0 || installers[0].ObjectContainer != null)
                return;
            if (p_scene == null)
                throw new InvalidOperationException($"No scene container to install '{p_gameObject.name}' in: create a SceneContainer first.");

            var container = new ObjectContainer(p_scene, p_gameObject);
            installers[0]._ownsContainer = true;
            foreach (ObjectInstaller installer in installers)
                installer.ObjectContainer = container;
            if (p_gameObject.CompareTag("Player") && p_scene.Project is ProjectContainer project)
                project.Player = container;

            foreach (ObjectInstaller installer in installers)
            {
                if (installer is ObjectContainerInstaller containerInstaller)
                    containerInstaller.Install();
            }
            ForEachManager(container, p_manager => p_manager.InitializeElement());
            foreach (ObjectInstaller installer in installers)
                installer.Initialized = true;
            foreach (ObjectInstaller installer in installers)
                installer.OnContainerInstalled?.Invoke(installer);
        }

        private static void ForEachManager(ObjectContainer p_container, Action<ILogicManager<IObjectContainer>> p_action)
        {
            List<object> elements = p_container.Elements;
            for (int i = 0; i < elements.Count; i++)
            {
                if (elements[i] is ILogicManager<IObjectContainer> manager)
                    p_action(manager);
            }
        }

        private void Start()
        {
            if (ObjectContainer == null)
                InstallObject(gameObject, SceneContainer.Active);
        }

        private void Update()
        {
            if (_ownsContainer && Initialized)
                ForEachManager((ObjectContainer)ObjectContainer, p_manager => p_manager.TickElement());
        }

        private void OnDestroy()
        {
            if (_ownsContainer && Initialized)
                ForEachManager((ObjectContainer)ObjectContainer, p_manager => p_manager.DisposeElement());
        }
    }

    public abstract class ObjectContainerInstaller : ObjectInstaller
    {
        protected IObjectContainer Container => ObjectContainer;

        public abstract void Install();
    }
}
