// Replacement of the game's world modules (ElleLia.VF.*: interaction, extraction, construction, production, settlement, gods, dialogues, date-time, save, compass, large resources): state holders the host drives.
using System;
using System.Collections.Generic;
using ElleLia.Core.Animator.Data;
using ElleLia.Core.Animator.Logic;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.Helpers;
using ElleLia.VF.Compass.Data;
using ElleLia.VF.Construction.Logic;
using ElleLia.VF.Gods.Logic;
using ElleLia.VF.Interaction.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Logic;
using ElleLia.VF.Production.Data;
using ElleLia.VF.Settlement.Data;
using UnityEngine;

namespace ElleLia.VF.Interaction.Logic
{
    public interface IInteraction
    {
        void FinishInteraction();
    }

    public interface IInteractionPlayerManager
    {
        event BoolDelegate CanInteract;
        bool IsInAnimation { get; }
        object SelectedInteractable { get; }
        IInteraction CurrentInteraction { get; }
    }

    public class InteractionPlayerManager : LogicManager<IObjectContainer>, IInteractionPlayerManager
    {
        public event BoolDelegate CanInteract;

        public bool IsInAnimation { get; set; }
        public object SelectedInteractable { get; set; }
        public IInteraction CurrentInteraction { get; private set; }
        /// <summary>Host: true when every CanInteract member agrees.</summary>
        public bool CanInteractNow => CanInteract.InvokeAllMembers();

        public InteractionPlayerManager(IObjectContainer p_container) : base(p_container) { }

        /// <summary>Host: starts an interaction; p_onFinished runs when it is finished.</summary>
        public Interaction StartInteraction(Action p_onFinished = null)
        {
            Interaction interaction = null;
            CurrentInteraction = interaction = new Interaction(() =>
            {
                if (CurrentInteraction == interaction)
                    CurrentInteraction = null;
                p_onFinished?.Invoke();
            });
            return interaction;
        }
    }

    public class Interaction : IInteraction
    {
        private Action _onFinish;

        public bool IsFinished => _onFinish == null;

        internal Interaction(Action p_onFinish) => _onFinish = p_onFinish;

        public void FinishInteraction()
        {
            var onFinish = _onFinish;
            _onFinish = null;
            onFinish?.Invoke();
        }
    }
}

namespace ElleLia.VF.Extraction.Logic
{
    /// <summary>Manager and Data exist from Awake (right after AddComponent or Instantiate).</summary>
    public class PickableObjectInstaller : MonoBehaviour
    {
        [SerializeField] internal ItemSchemeSO _itemScheme;

        public PickableObjectManager Manager { get; private set; }
        public PickableObjectData Data { get; private set; }

        private void Awake()
        {
            Manager = new PickableObjectManager();
            Data = new PickableObjectData(this);
        }
    }

    public class PickableObjectManager
    {
        public bool CanSaveObject { get; set; } = true;
        public bool BlockInteraction { get; set; }
    }

    public class PickableObjectData
    {
        private readonly PickableObjectInstaller _installer;

        internal PickableObjectData(PickableObjectInstaller p_installer) => _installer = p_installer;

        public ItemSchemeSO ItemScheme => _installer._itemScheme;
    }
}

namespace ElleLia.VF.Construction.Logic
{
    public interface IConstructionPlayerManager
    {
        void ExitPlacingMode();
    }
}

namespace ElleLia.VF.Construction.Data
{
    public class ConstructionPlayerManager : LogicManager<IObjectContainer>, IConstructionPlayerManager
    {
        public bool IsPlacing { get; private set; }

        public ConstructionPlayerManager(IObjectContainer p_container) : base(p_container) { }

        public void EnterPlacingMode() => IsPlacing = true;

        public void ExitPlacingMode() => IsPlacing = false;
    }
}

namespace ElleLia.VF.Production.Data
{
    public class BarItem : Item
    {
        public float Heat { get; set; }

        public BarItem(string p_name, ItemCategorySO p_category = null) : base(p_name, p_category) { }

        public void Reset() => Heat = 0f;
    }
}

namespace ElleLia.VF.Production.Logic
{
    public interface IProductionObjectManager
    {
        bool IsPliersEquipped();
        bool IsIngotEquipped();
        BarItem GetEquippedIngot();
        Item GetEquippedPliers();
    }

    /// <summary>Pliers/ingot held by the host's choice; each is let go when the equipment unequips it.</summary>
    public class ProductionObjectManager : LogicManager<IObjectContainer>, IProductionObjectManager, ILogicManager<IObjectContainer>
    {
        public Item Pliers { get; set; }
        public BarItem Ingot { get; set; }

        public ProductionObjectManager(IObjectContainer p_container) : base(p_container) { }

        public void InitializeElement()
        {
            var equipment = Container.GetElement<IEquipmentPlayerManager>(false);
            if (equipment != null)
                equipment.OnUnequipped += (_, p_item) =>
                {
                    if (p_item == Pliers) Pliers = null;
                    if (p_item == Ingot) Ingot = null;
                };
        }

        public bool IsPliersEquipped() => Pliers != null;
        public bool IsIngotEquipped() => Ingot != null;
        public BarItem GetEquippedIngot() => Ingot;
        public Item GetEquippedPliers() => Pliers;
    }
}

namespace ElleLia.VF.Settlement.Data
{
    public class WorkStationStageConfigSO : ScriptableObject
    {
        [field: SerializeField] public AnimationDataSO AnimationStart { get; private set; }
        [field: SerializeField] public AnimationDataSO AnimationLoop { get; private set; }
        [field: SerializeField] public AnimationDataSO AnimationAction { get; private set; }
        [field: SerializeField] public AnimationDataSO AnimationFinish { get; private set; }
    }
}

namespace ElleLia.VF.Settlement.Logic
{
    public interface IWorkStationStage
    {
        WorkStationStageConfigSO Config { get; }
    }

    public interface IWorkStationUserPlayerManager
    {
        object StageContainer { get; }
        IAnimatorObjectManager StageAnimatorManager { get; }
        IWorkStationStage Stage { get; }
    }

    public class WorkStationStage : IWorkStationStage
    {
        public WorkStationStageConfigSO Config { get; }

        public WorkStationStage(WorkStationStageConfigSO p_config) => Config = p_config;
    }

    public class WorkStationUserPlayerManager : LogicManager<IObjectContainer>, IWorkStationUserPlayerManager
    {
        public object StageContainer { get; private set; }
        public IAnimatorObjectManager StageAnimatorManager { get; private set; }
        public IWorkStationStage Stage { get; private set; }

        public WorkStationUserPlayerManager(IObjectContainer p_container) : base(p_container) { }

        /// <summary>Host: uses a workstation; this starts the player's interaction, whose finishing leaves it.</summary>
        public void EnterWorkStation(object p_stageContainer, IAnimatorObjectManager p_stageAnimator, WorkStationStageConfigSO p_config)
        {
            StageContainer = p_stageContainer;
            StageAnimatorManager = p_stageAnimator;
            Stage = new WorkStationStage(p_config);
            Container.GetElement<InteractionPlayerManager>(false)?.StartInteraction(ExitWorkStation);
        }

        /// <summary>Leaving plays the stage's finish animation, when it has one.</summary>
        public void ExitWorkStation()
        {
            var finish = Stage?.Config.AnimationFinish;
            if (finish != null)
                StageAnimatorManager.Play(finish);
            StageContainer = null;
            StageAnimatorManager = null;
            Stage = null;
        }
    }
}

namespace ElleLia.VF.Gods.Logic
{
    public interface IAltarObjectManager
    {
        bool IsPlayingAnimation { get; }
        event Action OnRitualAnimationEnd;
    }

    public interface IRitualsSceneManager
    {
        IEnumerable<IAltarObjectManager> AltarObjectManagers { get; }
    }

    public class RitualsSceneManager : LogicManager<ISceneContainer>, IRitualsSceneManager
    {
        private readonly List<IAltarObjectManager> _altars = new();

        public IEnumerable<IAltarObjectManager> AltarObjectManagers => _altars;

        public RitualsSceneManager(ISceneContainer p_container) : base(p_container) { }

        public void AddAltar(IAltarObjectManager p_altar) => _altars.Add(p_altar);
    }

    /// <summary>Adds itself to the scene's RitualsSceneManager when there is one.</summary>
    public class AltarObjectManager : LogicManager<IObjectContainer>, IAltarObjectManager
    {
        public event Action OnRitualAnimationEnd;

        public bool IsPlayingAnimation { get; private set; }

        public AltarObjectManager(IObjectContainer p_container) : base(p_container)
        {
            Container.Scene?.GetElement<RitualsSceneManager>(false)?.AddAltar(this);
        }

        public void StartRitualAnimation() => IsPlayingAnimation = true;

        public void EndRitualAnimation()
        {
            IsPlayingAnimation = false;
            OnRitualAnimationEnd?.Invoke();
        }
    }
}

namespace ElleLia.VF.Dialogues.Logic
{
    public interface IDialoguesSceneManager
    {
        bool IsAnyDialogueActive();
        void StopDialogue();
    }

    public class DialoguesSceneManager : LogicManager<ISceneContainer>, IDialoguesSceneManager
    {
        public string ActiveDialogue { get; private set; }

        public DialoguesSceneManager(ISceneContainer p_container) : base(p_container) { }

        public void StartDialogue(string p_name) => ActiveDialogue = p_name;

        public bool IsAnyDialogueActive() => ActiveDialogue != null;

        public void StopDialogue() => ActiveDialogue = null;
    }
}

namespace ElleLia.VF.DateTime.Logic
{
    public interface IDateTimeSceneManager
    {
        void TimeLapse(int p_days, int p_hours, int p_minutes);
    }

    public class DateTimeSceneManager : LogicManager<ISceneContainer>, IDateTimeSceneManager
    {
        public TimeSpan GameTime { get; private set; }

        public DateTimeSceneManager(ISceneContainer p_container, TimeSpan p_start = default) : base(p_container)
        {
            GameTime = p_start;
        }

        public void TimeLapse(int p_days, int p_hours, int p_minutes) => GameTime += new TimeSpan(p_days, p_hours, p_minutes, 0);
    }
}

namespace ElleLia.VF.Save.Logic
{
    public interface ISaveProjectManager
    {
        bool IsLoadingGame { get; }
    }

    public class SaveProjectManager : LogicManager<IProjectContainer>, ISaveProjectManager
    {
        public bool IsLoadingGame { get; set; }

        public SaveProjectManager(IProjectContainer p_container) : base(p_container) { }
    }
}

namespace ElleLia.VF.Compass.Data
{
    public class NavigationObjectDefinitionSO : ScriptableObject { }
}

namespace ElleLia.VF.Compass.Logic
{
    public class NavigationObject : MonoBehaviour
    {
        public bool Enabled { get; set; }
        public NavigationObjectDefinitionSO Definition { get; private set; }

        public void SetupFromDefinition(NavigationObjectDefinitionSO p_definition) => Definition = p_definition;
    }
}

namespace ElleLia.VF.LargeResources.Logic
{
    public class LargeResourcePlayerManager : LogicManager<IObjectContainer>
    {
        public event Action OnTakingAnimationEnd;

        public int CarriedCount { get; private set; }
        public bool IsTaking { get; private set; }
        public bool IsCarrying => CarriedCount > 0 || IsTaking;

        public LargeResourcePlayerManager(IObjectContainer p_container) : base(p_container) { }

        public void Carry() => CarriedCount++;

        public void StartTaking() => IsTaking = true;

        /// <summary>Host: the taking animation ends, the resource is carried.</summary>
        public void EndTaking()
        {
            IsTaking = false;
            CarriedCount++;
            OnTakingAnimationEnd?.Invoke();
        }

        public void DropAllResources() => CarriedCount = 0;
    }
}
