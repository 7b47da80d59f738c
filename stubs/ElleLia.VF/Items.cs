// Replacement of the game's items, inventory, equipment, pouches and loot modules (ElleLia.VF.Items.*): plain items and stacks, per-object managers holding their own state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ElleLia.Core.Architecture.Data;
using ElleLia.Core.Architecture.Logic;
using ElleLia.VF.Items.Data;
using ElleLia.VF.Items.Inventory.Equipment.Data;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ElleLia.VF.Items.Data
{
    public class ItemCategorySO : ScriptableObject { }

    public class ItemSchemeSO : ScriptableObject { }

    public enum AimType { Throw, Shoot }

    public class Item
    {
        public string Name { get; }
        public ItemCategorySO Category { get; }

        public Item(string p_name, ItemCategorySO p_category = null)
        {
            Name = p_name;
            Category = p_category;
        }
    }

    public class ToolItem : Item
    {
        public bool CanAim { get; init; }
        public AimType AimType { get; init; }
        public AK.Wwise.Event SurfaceHitEvent { get; init; }
        public EquippableData EquippableData { get; init; }

        public ToolItem(string p_name, ItemCategorySO p_category = null) : base(p_name, p_category) { }
    }

    public class EquippableData
    {
        private readonly GameObject _prefab;

        public EquippableData(GameObject p_prefab) => _prefab = p_prefab;

        public GameObject GetPrefab() => _prefab;
    }

    public class ItemStack
    {
        public Item Item { get; }
        public int Amount { get; internal set; }
        /// <summary>Bounded stacks stay with the player on death (left out of the death pouch).</summary>
        public bool Bounded { get; }

        public ItemStack(Item p_item, int p_amount, bool p_bounded = false)
        {
            Item = p_item;
            Amount = p_amount;
            Bounded = p_bounded;
        }
    }
}

namespace ElleLia.VF.Items.Inventory.Equipment.Data
{
    public class EquipmentSlotDefinitionSO : ScriptableObject { }

    public class EquipmentSlot
    {
        public EquipmentSlotDefinitionSO Definition { get; }
        public ItemStack ItemStack { get; internal set; }
        public GameObject GO { get; internal set; }

        internal EquipmentSlot(EquipmentSlotDefinitionSO p_definition) => Definition = p_definition;
    }
}

namespace ElleLia.VF.Items.Inventory.Equipment.Logic
{
    public interface IEquipmentPlayerManager
    {
        event Action<EquipmentSlot> OnEquipped;
        event Action<EquipmentSlot, Item> OnUnequipped;
        event Action<bool> OnToggledItemsInHands;
        event Action OnSwitched;
        event Action<ItemStack> OnDeselectAnimEnd;
        EquipmentSlotDefinitionSO HandSlotDefinition { get; }
        EquipmentSlotDefinitionSO QuiverSlotDefinition { get; }
        T GetItemInHand<T>() where T : Item;
        EquipmentSlot GetHandSlot();
        void UnEquip(Item p_item);
        void UnEquipWithAnimation(Item p_item);
        void UnEquipWithAnimation(ItemStack p_stack);
        void ToggleToolsInHands(bool p_show, bool p_arg2);
    }

    /// <summary>Slots by definition (hand, quiver, any other the host equips into); a slot shares the
    /// inventory's ItemStack object, so removing from the inventory lowers its amount.</summary>
    public class EquipmentPlayerManager : LogicManager<IObjectContainer>, IEquipmentPlayerManager
    {
        public const float DESELECT_DURATION = 0.3f;

        private readonly List<EquipmentSlot> _slots = new();
        private readonly Transform _holder;

        public event Action<EquipmentSlot> OnEquipped;
        public event Action<EquipmentSlot, Item> OnUnequipped;
        public event Action<bool> OnToggledItemsInHands;
        public event Action OnSwitched;
        public event Action<ItemStack> OnDeselectAnimEnd;

        public EquipmentSlotDefinitionSO HandSlotDefinition { get; }
        public EquipmentSlotDefinitionSO QuiverSlotDefinition { get; }

        public EquipmentPlayerManager(IObjectContainer p_container, EquipmentSlotDefinitionSO p_handSlot,
            EquipmentSlotDefinitionSO p_quiverSlot, Transform p_holder = null) : base(p_container)
        {
            HandSlotDefinition = p_handSlot;
            QuiverSlotDefinition = p_quiverSlot;
            _holder = p_holder;
            GetSlot(p_handSlot);
            GetSlot(p_quiverSlot);
        }

        public EquipmentSlot GetSlot(EquipmentSlotDefinitionSO p_definition)
        {
            var slot = _slots.Find(s => s.Definition == p_definition);
            if (slot == null)
                _slots.Add(slot = new EquipmentSlot(p_definition));
            return slot;
        }

        /// <summary>Host: puts the stack in the slot and spawns its visual under the holder. Equipping
        /// over an occupied quiver is an ammunition switch (OnSwitched before OnEquipped).</summary>
        public EquipmentSlot Equip(ItemStack p_stack, EquipmentSlotDefinitionSO p_definition)
        {
            var slot = GetSlot(p_definition);
            var isSwitch = slot.ItemStack != null && p_definition == QuiverSlotDefinition;
            if (slot.ItemStack != null)
                UnEquip(slot);
            var prefab = (p_stack.Item as ToolItem)?.EquippableData?.GetPrefab();
            slot.GO = prefab ? Object.Instantiate(prefab) : new GameObject(p_stack.Item.Name);
            if (_holder)
                slot.GO.transform.SetParent(_holder, false);
            slot.ItemStack = p_stack;
            if (isSwitch)
                OnSwitched?.Invoke();
            OnEquipped?.Invoke(slot);
            return slot;
        }

        public T GetItemInHand<T>() where T : Item => GetHandSlot().ItemStack?.Item as T;

        public EquipmentSlot GetHandSlot() => GetSlot(HandSlotDefinition);

        public void UnEquip(Item p_item)
        {
            var slot = FindSlot(p_item);
            if (slot != null)
                UnEquip(slot);
        }

        public void UnEquipWithAnimation(Item p_item) => UnEquipWithAnimation(FindSlot(p_item)?.ItemStack);

        /// <summary>Unequips after the deselect delay on the frame clock, then raises OnDeselectAnimEnd.</summary>
        public void UnEquipWithAnimation(ItemStack p_stack) => PlayerLoop.StartCoroutine(DeselectRoutine(p_stack));

        public void ToggleToolsInHands(bool p_show, bool p_arg2)
        {
            var hand = GetHandSlot();
            if (hand.GO)
                hand.GO.SetActive(p_show);
            OnToggledItemsInHands?.Invoke(p_show);
        }

        private EquipmentSlot FindSlot(Item p_item) =>
            p_item == null ? null : _slots.Find(s => s.ItemStack != null && s.ItemStack.Item == p_item);

        private void UnEquip(EquipmentSlot p_slot)
        {
            var item = p_slot.ItemStack.Item;
            if (p_slot.GO)
                Object.Destroy(p_slot.GO);
            p_slot.GO = null;
            p_slot.ItemStack = null;
            OnUnequipped?.Invoke(p_slot, item);
        }

        private IEnumerator DeselectRoutine(ItemStack p_stack)
        {
            yield return new WaitForSeconds(DESELECT_DURATION);
            var slot = p_stack == null ? null : _slots.Find(s => s.ItemStack == p_stack);
            if (slot != null)
                UnEquip(slot);
            OnDeselectAnimEnd?.Invoke(p_stack);
        }
    }
}

namespace ElleLia.VF.Items.Inventory.Logic
{
    public interface IInventoryObjectManager
    {
        bool Remove(Item p_item, int p_amount);
        IEnumerable<ItemStack> GetAllStacksWithoutBounded();
    }

    public interface ILootableObjectManager
    {
        void SetActive(bool p_active);
    }

    public class InventoryObjectManager : LogicManager<IObjectContainer>, IInventoryObjectManager
    {
        private readonly List<ItemStack> _stacks = new();

        public IReadOnlyList<ItemStack> Stacks => _stacks;

        public InventoryObjectManager(IObjectContainer p_container) : base(p_container) { }

        /// <summary>Host: adds to the stack of the same item and bound flag (or a new one) and returns it.</summary>
        public ItemStack Add(Item p_item, int p_amount, bool p_bounded = false)
        {
            var stack = _stacks.Find(s => s.Item == p_item && s.Bounded == p_bounded);
            if (stack == null)
                _stacks.Add(stack = new ItemStack(p_item, 0, p_bounded));
            stack.Amount += p_amount;
            return stack;
        }

        public bool Remove(Item p_item, int p_amount)
        {
            var stack = _stacks.Find(s => s.Item == p_item && s.Amount >= p_amount);
            if (stack == null)
                return false;
            stack.Amount -= p_amount;
            if (stack.Amount == 0)
                _stacks.Remove(stack);
            return true;
        }

        public IEnumerable<ItemStack> GetAllStacksWithoutBounded() => _stacks.FindAll(s => !s.Bounded);
    }

    public class LootableObjectManager : LogicManager<IObjectContainer>, ILootableObjectManager
    {
        public bool IsActive { get; private set; }

        public LootableObjectManager(IObjectContainer p_container) : base(p_container) { }

        public void SetActive(bool p_active) => IsActive = p_active;
    }
}

namespace ElleLia.VF.Items.Inventory.Pouches.Logic
{
    public interface IPouchesSceneManager
    {
        IPouchObjectManager CreatePouch(ItemStack[] p_stacks, bool p_arg2);
    }

    public interface IPouchObjectManager : ILogicManager<IObjectContainer> { }

    /// <summary>Spawns the host's pouch prefab (with a NavigationObject child) at the player's feet.</summary>
    public class PouchesSceneManager : LogicManager<ISceneContainer>, IPouchesSceneManager
    {
        private readonly GameObject _pouchPrefab;
        private readonly List<PouchObjectManager> _pouches = new();

        public IReadOnlyList<PouchObjectManager> Pouches => _pouches;

        public PouchesSceneManager(ISceneContainer p_container, GameObject p_pouchPrefab) : base(p_container)
        {
            _pouchPrefab = p_pouchPrefab;
        }

        public IPouchObjectManager CreatePouch(ItemStack[] p_stacks, bool p_arg2)
        {
            var player = Container.Project?.Player?.GameObject;
            var position = player ? player.transform.position : Vector3.zero;
            var go = Container.InstantiatePrefab(_pouchPrefab, position, Quaternion.identity);
            // The pouch's container: the one its installers built, else a new one for the clone.
            var container = go.GetComponent<ObjectInstaller>()?.ObjectContainer ?? new ObjectContainer(Container, go);
            var pouch = new PouchObjectManager(container, p_stacks);
            _pouches.Add(pouch);
            return pouch;
        }
    }

    public class PouchObjectManager : LogicManager<IObjectContainer>, IPouchObjectManager
    {
        public IReadOnlyList<ItemStack> Stacks { get; }

        public PouchObjectManager(IObjectContainer p_container, ItemStack[] p_stacks) : base(p_container)
        {
            // The pouch holds its own stacks, apart from the inventory's.
            Stacks = p_stacks.Select(s => new ItemStack(s.Item, s.Amount, s.Bounded)).ToArray();
        }
    }
}
