// Stand-in for the Unity engine (UnityEngine): objects, game objects, components, transforms, destroy and instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private string _name = "";
    internal bool IsDestroyed;
    internal bool IsDestroying;

    public string name
    {
        get => this is Component c && c.gameObject != null ? c.gameObject.name : _name;
        set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
    }

    /// <summary>False for null or destroyed objects (Unity null semantics).</summary>
    public static implicit operator bool(Object p_exists) => !ReferenceEquals(p_exists, null) && !p_exists.IsDestroyed;

    /// <summary>Destroys the object after p_t seconds of frame time, at the end of that frame.</summary>
    public static void Destroy(Object p_obj, float p_t = 0f)
    {
        if (ReferenceEquals(p_obj, null) || p_obj.IsDestroyed) return;
        PlayerLoop.ScheduleDestroy(p_obj, p_t);
    }

    public static T Instantiate<T>(T p_original) where T : Object => (T)Cloner.Clone(p_original, null, false, null);

    public static T Instantiate<T>(T p_original, Vector3 p_position, Quaternion p_rotation) where T : Object =>
        (T)Cloner.Clone(p_original, null, false, (p_position, p_rotation));

    public static T Instantiate<T>(T p_original, Transform p_parent) where T : Object =>
        (T)Cloner.Clone(p_original, p_parent, true, null);

    /// <summary>The components of type T on active scene objects.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        PlayerLoop.Objects.Where(p_go => p_go.activeInHierarchy).SelectMany(p_go => p_go.GetComponents<T>()).ToArray();

    public override string ToString() => $"{name} ({GetType().FullName})";
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject
    {
        var so = (T)Activator.CreateInstance(typeof(T), true);
        Serialization.InitFields(so, 0);
        // Only Awake is sent here, while Unity's ScriptableObject.CreateInstance also sends
        // OnEnable right after Awake.
        Messages.Invoke(so, "Awake");
        return so;
    }
}

public class GameObject : Object
{
    [ThreadStatic] internal static GameObject Constructing;
    internal readonly List<Component> Components = new List<Component>();
    private bool _activeSelf = true;
    private readonly Transform _transform;

    public GameObject() : this("New Game Object") { }

    public GameObject(string p_name)
    {
        name = p_name;
        _transform = (Transform)CreateComponent(typeof(Transform));
        PlayerLoop.Objects.Add(this);
    }

    public Transform transform => _transform;
    public int layer { get; set; }
    public string tag { get; set; } = "Untagged";
    public bool CompareTag(string p_tag) => tag == p_tag;
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool p_value)
    {
        if (_activeSelf == p_value) return;
        bool wasActive = activeInHierarchy;
        _activeSelf = p_value;
        if (!wasActive && activeInHierarchy) AwakeHierarchy();
        else if (wasActive && !activeInHierarchy) PlayerLoop.StopCoroutinesUnder(this);
    }

    internal void SetActiveSilently(bool p_value) => _activeSelf = p_value;

    /// <summary>Runs the pending Awakes of this object and its active children (once active in hierarchy).</summary>
    internal void AwakeHierarchy()
    {
        if (IsDestroyed || !activeInHierarchy) return;
        foreach (var c in Components.ToArray())
            if (c is MonoBehaviour mb && !mb.IsDestroyed && activeInHierarchy) mb.RunAwake();
        foreach (var child in _transform.Children.ToArray())
            if (child.gameObject.activeSelf) child.gameObject.AwakeHierarchy();
    }

    internal Component CreateComponent(Type p_type)
    {
        var previous = Constructing;
        Constructing = this;
        try
        {
            var c = (Component)Activator.CreateInstance(p_type, true);
            c.GameObjectRef = this;
            Components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.Behaviours.Add(mb);
            return c;
        }
        finally { Constructing = previous; }
    }

    internal Component AddComponent(Type p_type)
    {
        if (p_type == typeof(Transform) || p_type.IsAbstract) throw new ArgumentException($"Cannot add component {p_type.Name}");
        foreach (RequireComponentAttribute req in p_type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            if (GetComponent(req.RequiredType) == null) AddComponent(req.RequiredType);
        var c = CreateComponent(p_type);
        Serialization.InitFields(c, 0);
        if (c is MonoBehaviour mb && activeInHierarchy) mb.RunAwake();
        return c;
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    internal Component GetComponent(Type p_type) => Components.FirstOrDefault(p_type.IsInstanceOfType);
    public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => Components.OfType<T>().ToArray();
    public bool TryGetComponent<T>(out T p_component)
    {
        p_component = GetComponent<T>();
        return p_component != null;
    }

    public T GetComponentInChildren<T>(bool p_includeInactive = false) => GetComponentsInChildren<T>(p_includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool p_includeInactive = false)
    {
        var result = new List<T>();
        Collect(this, p_includeInactive, result);
        return result.ToArray();
    }

    private static void Collect<T>(GameObject p_go, bool p_includeInactive, List<T> p_result)
    {
        if (!p_includeInactive && !p_go.activeInHierarchy) return;
        p_result.AddRange(p_go.Components.OfType<T>());
        foreach (var child in p_go._transform.Children) Collect(child.gameObject, p_includeInactive, p_result);
    }
}

public class Component : Object
{
    internal GameObject GameObjectRef;

    protected Component() { GameObjectRef = GameObject.Constructing; }

    public GameObject gameObject => GameObjectRef;
    public Transform transform => GameObjectRef?.transform;
    public string tag { get => GameObjectRef.tag; set => GameObjectRef.tag = value; }
    public bool CompareTag(string p_tag) => GameObjectRef.CompareTag(p_tag);
    public T GetComponent<T>() => GameObjectRef.GetComponent<T>();
    public T[] GetComponents<T>() => GameObjectRef.GetComponents<T>();
    public bool TryGetComponent<T>(out T p_component) => GameObjectRef.TryGetComponent(out p_component);
    public T GetComponentInChildren<T>(bool p_includeInactive = false) => GameObjectRef.GetComponentInChildren<T>(p_includeInactive);
    public T[] GetComponentsInChildren<T>(bool p_includeInactive = false) => GameObjectRef.GetComponentsInChildren<T>(p_includeInactive);
}

public class Behaviour : Component
{
    [SerializeField] private bool _enabled = true;

    public bool enabled
    {
        get => _enabled;
        // Assigning true runs the OnEnabled hook every time, even when the behaviour is already
        // enabled or its object is inactive. Assigning false runs nothing. Unity sends OnEnable
        // only when an active behaviour goes from disabled to enabled, and sends OnDisable when it
        // is disabled again.
        set { _enabled = value; if (value) OnEnabled(); }
    }

    internal virtual void OnEnabled() { }
}

public class Transform : Component, IEnumerable
{
    [SerializeField] private Vector3 _localPosition;
    [SerializeField] private Quaternion _localRotation = Quaternion.identity;
    [SerializeField] private Vector3 _localScale = Vector3.one;
    private Transform _parent;
    internal readonly List<Transform> Children = new List<Transform>();

    public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
    public Quaternion localRotation { get => _localRotation; set => _localRotation = value; }
    public Vector3 localScale { get => _localScale; set => _localScale = value; }

    public Vector3 position
    {
        get => _parent == null ? _localPosition : _parent.TransformPoint(_localPosition);
        set => _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
    }

    public Quaternion rotation
    {
        get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
        set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
    }

    internal Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }
    public Vector3 forward => rotation * Vector3.forward;
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;

    internal Vector3 TransformPoint(Vector3 p_local)
    {
        Vector3 p = _localRotation * Vector3.Scale(_localScale, p_local) + _localPosition;
        return _parent == null ? p : _parent.TransformPoint(p);
    }

    internal Vector3 InverseTransformPoint(Vector3 p_world)
    {
        Vector3 p = _parent == null ? p_world : _parent.InverseTransformPoint(p_world);
        return Vector3.Divide(Quaternion.Inverse(_localRotation) * (p - _localPosition), _localScale);
    }

    public Transform parent { get => _parent; set => SetParent(value, true); }

    public void SetParent(Transform p_parent, bool p_worldPositionStays = true)
    {
        if (ReferenceEquals(p_parent, _parent)) return;
        for (var t = p_parent; t != null; t = t._parent)
            if (ReferenceEquals(t, this)) throw new InvalidOperationException("A transform cannot be parented to its own child.");
        Vector3 pos = position, scale = lossyScale;
        Quaternion rot = rotation;
        bool wasActive = gameObject.activeInHierarchy;
        _parent?.Children.Remove(this);
        _parent = p_parent;
        _parent?.Children.Add(this);
        if (p_worldPositionStays)
        {
            position = pos;
            rotation = rot;
            _localScale = _parent == null ? scale : Vector3.Divide(scale, _parent.lossyScale);
        }
        if (!wasActive && gameObject.activeInHierarchy) gameObject.AwakeHierarchy();
        else if (wasActive && !gameObject.activeInHierarchy) PlayerLoop.StopCoroutinesUnder(gameObject);
    }

    internal void SetParentSilently(Transform p_parent)
    {
        _parent = p_parent;
        p_parent.Children.Add(this);
    }

    internal void DetachSilently()
    {
        _parent?.Children.Remove(this);
        _parent = null;
    }

    public int childCount => Children.Count;
    public Transform GetChild(int p_index) => Children[p_index];

    /// <summary>Direct child by name.</summary>
    public Transform Find(string p_name) => Children.FirstOrDefault(c => c.name == p_name);

    public void Rotate(Vector3 p_eulers, Space p_relativeTo = Space.Self)
    {
        var r = Quaternion.Euler(p_eulers);
        if (p_relativeTo == Space.Self) _localRotation = _localRotation * r;
        else rotation = r * rotation;
    }

    public void Rotate(float p_xAngle, float p_yAngle, float p_zAngle) => Rotate(new Vector3(p_xAngle, p_yAngle, p_zAngle), Space.Self);

    public void SetPositionAndRotation(Vector3 p_position, Quaternion p_rotation)
    {
        position = p_position;
        rotation = p_rotation;
    }

    public IEnumerator GetEnumerator() => Children.ToArray().GetEnumerator();
}

/// <summary>Unity-style serialization helpers: which fields are serialized, null-field initialisation and cloning copies.</summary>
internal static class Serialization
{
    private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();
    private static readonly object _skip = new object();

    internal static FieldInfo[] SerializedFields(Type p_type)
    {
        lock (_fields)
        {
            if (_fields.TryGetValue(p_type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            for (var t = p_type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Flags))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !f.IsLiteral)
                        list.Add(f);
            return _fields[p_type] = list.ToArray();
        }
    }

    private static bool IsPlainSerializable(Type p_type) =>
        p_type.IsDefined(typeof(SerializableAttribute), false) && !p_type.IsAbstract && !p_type.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(p_type)
        && !typeof(Object).IsAssignableFrom(p_type) && !(p_type.Namespace ?? "").StartsWith("System");

    /// <summary>Element type of a one-dimensional array or a List&lt;T&gt;, else null.</summary>
    internal static Type ElementType(Type p_type) =>
        p_type.IsArray && p_type.GetArrayRank() == 1 ? p_type.GetElementType()
        : p_type.IsGenericType && p_type.GetGenericTypeDefinition() == typeof(List<>) ? p_type.GetGenericArguments()[0] : null;

    internal static object MakeCollection(Type p_type, IList<object> p_items)
    {
        IList result = p_type.IsArray ? Array.CreateInstance(p_type.GetElementType(), p_items.Count) : (IList)Activator.CreateInstance(p_type);
        for (int i = 0; i < p_items.Count; i++)
            if (p_type.IsArray) result[i] = p_items[i];
            else result.Add(p_items[i]);
        return result;
    }

    /// <summary>Gives null serialized arrays, lists and [Serializable] plain classes an empty value, as Unity does.</summary>
    internal static void InitFields(object p_target, int p_depth)
    {
        // Plain serializable objects nested deeper than this are left null and uninitialised here,
        // a shallower cut than Unity's serialization depth limit of 10 levels.
        if (p_depth > 7) return;
        foreach (var f in SerializedFields(p_target.GetType()))
        {
            Type t = f.FieldType;
            object value = f.GetValue(p_target);
            if (value == null)
            {
                if (ElementType(t) != null) value = MakeCollection(t, Array.Empty<object>());
                else if (t.IsClass && IsPlainSerializable(t)) value = New(t);
                else continue;
                f.SetValue(p_target, value);
            }
            if (t.IsClass && IsPlainSerializable(t)) InitFields(value, p_depth + 1);
        }
    }

    private static object New(Type p_type) =>
        p_type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
            ? Activator.CreateInstance(p_type, true)
            : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(p_type);

    /// <summary>Copies the serialized fields of p_source into p_target, remapping Objects through p_map.</summary>
    internal static void CopyFields(object p_source, object p_target, Dictionary<Object, Object> p_map, int p_depth)
    {
        foreach (var f in SerializedFields(p_source.GetType()))
        {
            object copy = CopyValue(f.GetValue(p_source), f.FieldType, p_map, p_depth);
            if (!ReferenceEquals(copy, _skip)) f.SetValue(p_target, copy);
        }
    }

    private static object CopyValue(object p_value, Type p_type, Dictionary<Object, Object> p_map, int p_depth)
    {
        if (typeof(Object).IsAssignableFrom(p_type))
            return p_value is Object o && p_map.TryGetValue(o, out var mapped) ? mapped : p_value;
        if (p_type.IsPrimitive || p_type.IsEnum || p_type == typeof(string)) return p_value;
        if (p_depth > 7) return _skip;
        if (ElementType(p_type) is Type element)
        {
            if (p_value == null) return null;
            var items = new List<object>();
            foreach (var item in (IList)p_value)
            {
                object v = CopyValue(item, element, p_map, p_depth + 1);
                if (ReferenceEquals(v, _skip)) return _skip;
                items.Add(v);
            }
            return MakeCollection(p_type, items);
        }
        if (p_type.IsValueType)
        {
            if (!IsPlainSerializable(p_type) || p_type.Namespace == "UnityEngine") return p_value;
            object boxed = Activator.CreateInstance(p_type);
            CopyFields(p_value, boxed, p_map, p_depth + 1);
            return boxed;
        }
        if (!IsPlainSerializable(p_type)) return _skip;
        if (p_value == null) return null;
        object clone = New(p_type);
        CopyFields(p_value, clone, p_map, p_depth + 1);
        return clone;
    }
}

/// <summary>Object.Instantiate: clones a hierarchy with its components' serialized fields, remapping inner references.</summary>
internal static class Cloner
{
    internal static Object Clone(Object p_original, Transform p_parent, bool p_hasParent, (Vector3, Quaternion)? p_pose)
    {
        if (!p_original) throw new ArgumentException("The Object you want to instantiate is null or destroyed.");
        if (p_original is ScriptableObject so)
        {
            var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
            Serialization.CopyFields(so, copy, new Dictionary<Object, Object>(), 0);
            Serialization.InitFields(copy, 0);
            copy.name = so.name + "(Clone)";
            Messages.Invoke(copy, "Awake");
            return copy;
        }
        GameObject source = p_original as GameObject ?? ((Component)p_original).gameObject;
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        GameObject root = Shell(source, map);
        foreach (var pair in map)
            if (pair.Key is Component)
            {
                Serialization.CopyFields(pair.Key, pair.Value, map, 0);
                Serialization.InitFields(pair.Value, 0);
            }
        root.name = source.name + "(Clone)";
        Transform rt = root.transform;
        if (p_hasParent) rt.SetParent(p_parent, false);
        if (p_pose.HasValue) rt.SetPositionAndRotation(p_pose.Value.Item1, p_pose.Value.Item2);
        else if (!p_hasParent) rt.SetPositionAndRotation(source.transform.position, source.transform.rotation);
        root.AwakeHierarchy();
        return map[p_original];
    }

    private static GameObject Shell(GameObject p_source, Dictionary<Object, Object> p_map)
    {
        var go = new GameObject(p_source.name) { layer = p_source.layer, tag = p_source.tag };
        go.SetActiveSilently(p_source.activeSelf);
        p_map[p_source] = go;
        p_map[p_source.transform] = go.transform;
        foreach (var c in p_source.Components)
            if (!(c is Transform)) p_map[c] = go.CreateComponent(c.GetType());
        foreach (var child in p_source.transform.Children)
            Shell(child.gameObject, p_map).transform.SetParentSilently(go.transform);
        return go;
    }
}
