// Replacement of the maker's framework (ElleLia.Core.UI): panel controllers, their schemes and references, and the scene UI manager.
using System.Collections.Generic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Core.UI.Logic;
using UnityEngine;

namespace ElleLia.Core.UI.Logic
{
    public struct PanelControllerBaseData
    {
        public ISceneContainer SceneContainer { get; }
        public PanelReferences PanelReferences { get; }

        public PanelControllerBaseData(ISceneContainer p_sceneContainer, PanelReferences p_panelReferences)
        {
            SceneContainer = p_sceneContainer;
            PanelReferences = p_panelReferences;
        }
    }

    public abstract class PanelControllerSchemeSO : ScriptableObject
    {
        public abstract PanelController CreatePanelController(ref PanelControllerBaseData p_baseData);
    }

    public abstract class PanelController
    {
        public static readonly int PauseMenuPanelId = 1;

        /// <summary>Host-facing: last value given to SetCursorAvailability.</summary>
        public static bool IsCursorAvailable { get; private set; }

        protected ISceneContainer SceneContainer { get; }
        protected PanelReferences PanelReferences { get; }
        public bool IsActive { get; private set; }

        protected PanelController(ref PanelControllerBaseData p_baseData)
        {
            SceneContainer = p_baseData.SceneContainer;
            PanelReferences = p_baseData.PanelReferences;
        }

        public static void SetCursorAvailability(bool p_available) => IsCursorAvailable = p_available;

        /// <summary>Shows an inactive panel or hides an active one (the fade duration has nothing to draw).</summary>
        public void ShowHidePanel(bool p_show, float p_duration = 0f)
        {
            if (p_show && !IsActive)
            {
                PreActivationLogic();
                IsActive = true;
                ActivationLogic();
            }
            else if (!p_show && IsActive)
            {
                PreDeactivationLogic();
                IsActive = false;
                DeactivationLogic();
            }
        }

        public virtual void OnStart() { }
        public virtual void OnDispose() { }
        public virtual void PreActivationLogic() { }
        public virtual void ActivationLogic() { }
        public virtual void PreDeactivationLogic() { }
        public virtual void DeactivationLogic() { }
    }

    public class PanelReferences
    {
        public PanelElementReferences[] PanelElements { get; }

        public PanelReferences(PanelElementReferences[] p_panelElements)
        {
            PanelElements = p_panelElements;
        }
    }

    /// <summary>References under one panel element root.</summary>
    public class PanelElementReferences
    {
        private readonly GameObject _root;

        public PanelElementReferences(GameObject p_root)
        {
            _root = p_root;
        }

        /// <summary>The component T on the first descendant of the root with that name that has one, or null.</summary>
        public T GetReference<T>(string p_name) where T : Component
        {
            return _root ? Find<T>(_root.transform, p_name) : null;
        }

        private static T Find<T>(Transform p_parent, string p_name) where T : Component
        {
            foreach (Transform child in p_parent)
            {
                if (child.name == p_name && child.TryGetComponent(out T component))
                    return component;
                T found = Find<T>(child, p_name);
                if (found)
                    return found;
            }
            return null;
        }
    }

    public interface IUiSceneManager
    {
        T GetPanel<T>(int p_panelId = 0) where T : PanelController;
        void DisableAllCorePanels(float p_duration);
    }
}

namespace ElleLia.Core.UI.Presentation
{
    public class UiSceneManager : LogicManager<ISceneContainer>, IUiSceneManager, ILogicManager<ISceneContainer>
    {
        private sealed class Entry
        {
            public PanelController Panel;
            public int Id;
            public bool IsCore;
            public bool Started;
        }

        private readonly List<Entry> _panels = new List<Entry>();

        public UiSceneManager(ISceneContainer p_container) : base(p_container)
        {
        }

        /// <summary>Host-facing: builds a panel through its scheme with references to the element roots, and adds it.</summary>
        public PanelController CreatePanel(PanelControllerSchemeSO p_scheme, int p_id, bool p_isCore, params GameObject[] p_elements)
        {
            var elements = new PanelElementReferences[p_elements?.Length ?? 0];
            for (int i = 0; i < elements.Length; i++)
                elements[i] = new PanelElementReferences(p_elements[i]);
            var baseData = new PanelControllerBaseData(Container, new PanelReferences(elements));
            PanelController panel = p_scheme.CreatePanelController(ref baseData);
            AddPanel(panel, p_id, p_isCore);
            return panel;
        }

        /// <summary>Host-facing: adds a panel built by the host.</summary>
        public void AddPanel(PanelController p_panel, int p_id, bool p_isCore)
        {
            _panels.Add(new Entry { Panel = p_panel, Id = p_id, IsCore = p_isCore });
        }

        /// <summary>Host-facing: once all panels exist, calls OnStart of every panel not started yet.</summary>
        public void StartPanels()
        {
            for (int i = 0; i < _panels.Count; i++)
            {
                if (_panels[i].Started)
                    continue;
                _panels[i].Started = true;
                _panels[i].Panel.OnStart();
            }
        }

        /// <summary>The panel of type T with that id (0: the first of type T), or null.</summary>
        public T GetPanel<T>(int p_panelId = 0) where T : PanelController
        {
            foreach (Entry entry in _panels)
            {
                if (entry.Panel is T panel && (p_panelId == 0 || entry.Id == p_panelId))
                    return panel;
            }
            return null;
        }

        public void DisableAllCorePanels(float p_duration)
        {
            foreach (Entry entry in _panels.ToArray())
            {
                if (entry.IsCore && entry.Panel.IsActive)
                    entry.Panel.ShowHidePanel(false, p_duration);
            }
        }

        public void DisposeElement()
        {
            foreach (Entry entry in _panels)
            {
                if (entry.Started)
                    entry.Panel.OnDispose();
            }
        }
    }
}
