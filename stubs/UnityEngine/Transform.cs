// Stand-in for Unity's Transform (UnityEngine): parent/child hierarchy, local and world position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        [System.NonSerialized] internal Transform parentInternal;
        [System.NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition = Vector3.zero;
        [SerializeField] Quaternion m_LocalRotation = Quaternion.identity;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        // World values are cached; a change marks this transform and all below it dirty.
        [System.NonSerialized] bool dirty = true;
        [System.NonSerialized] Vector3 worldPosition, worldScale;
        [System.NonSerialized] Quaternion worldRotation;

        /// <summary>
        /// Read-only in this stub, unlike Unity, where setting parent reparents the transform as
        /// SetParent does.
        /// </summary>
        public Transform parent { get { return parentInternal; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parentInternal != null) parentInternal.children.Remove(this);
            parentInternal = newParent;
            if (newParent != null) newParent.children.Add(this);
            MarkDirty();
            // Only world position and rotation are restored here, and the local scale is left as
            // it was. Unity also adjusts the scale so that the world scale stays the same.
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
            }
        }

        void MarkDirty()
        {
            if (dirty) return;
            dirty = true;
            foreach (Transform child in children) child.MarkDirty();
        }

        void Refresh()
        {
            if (!dirty) return;
            if (parentInternal == null)
            {
                worldPosition = m_LocalPosition;
                worldRotation = m_LocalRotation;
                worldScale = m_LocalScale;
            }
            else
            {
                worldPosition = parentInternal.TransformPoint(m_LocalPosition);
                worldRotation = parentInternal.rotation * m_LocalRotation;
                worldScale = Vector3.Scale(parentInternal.lossyScale, m_LocalScale);
            }
            dirty = false;
        }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; MarkDirty(); } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; MarkDirty(); } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; MarkDirty(); } }
        public Vector3 lossyScale { get { Refresh(); return worldScale; } }

        public Vector3 position
        {
            get { Refresh(); return worldPosition; }
            set { localPosition = parentInternal == null ? value : parentInternal.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { Refresh(); return worldRotation; }
            set { localRotation = parentInternal == null ? value : Quaternion.Inverse(parentInternal.rotation) * value; }
        }

        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }
        public Vector3 InverseTransformDirection(Vector3 direction) { return Quaternion.Inverse(rotation) * direction; }
        public Vector3 TransformPoint(Vector3 point) { return position + rotation * Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position);
            Vector3 s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public void LookAt(Transform target)
        {
            Vector3 direction = target.position - position;
            if (direction.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }
}
