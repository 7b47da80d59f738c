// Replacement of the maker's utilities (ElleLia.Utility): hierarchy layer change and a transform reparenting component.
using UnityEngine;

namespace ElleLia.Utility
{
    public static class GameObjectExtensions
    {
        /// <summary>Sets the layer of the object and of all its descendants.</summary>
        public static void ChangeChildrenLayer(this GameObject p_gameObject, int p_layer)
        {
            p_gameObject.layer = p_layer;
            foreach (Transform child in p_gameObject.transform)
                child.gameObject.ChangeChildrenLayer(p_layer);
        }
    }

    /// <summary>Moves a target transform under another parent and back again.</summary>
    public class TransformReparent : MonoBehaviour
    {
        [SerializeField] private Transform _target;
        [SerializeField] private Transform _newParent;

        private bool _stored;
        private Transform _storedParent;
        private Vector3 _storedLocalPosition;
        private Quaternion _storedLocalRotation;

        private Transform Target => _target ? _target : transform;

        /// <summary>Remembers the target's parent and local pose.</summary>
        public void Store()
        {
            _stored = true;
            _storedParent = Target.parent;
            _storedLocalPosition = Target.localPosition;
            _storedLocalRotation = Target.localRotation;
        }

        /// <summary>Moves the target under the new parent, keeping its world pose.</summary>
        public void Reparent()
        {
            Target.SetParent(_newParent, true);
        }

        /// <summary>Puts the target back under the stored parent with the stored local pose (nothing without a Store).</summary>
        public void Restore()
        {
            if (!_stored)
                return;
            Target.SetParent(_storedParent, false);
            Target.localPosition = _storedLocalPosition;
            Target.localRotation = _storedLocalRotation;
        }
    }
}
