// Stand-in for UnityEngine's Transform and Space (the Unity engine cannot be had here): a real
// hierarchy of local position, rotation and scale, from which the world values and matrices are
// computed; re-parenting keeps the world pose when asked to and sends OnEnable/OnDisable when the
// object's active state in the hierarchy changes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Every world value is recomputed on each read by multiplying up through the parent chain,
    /// with nothing cached, while SetParent records the world pose before CoreScenes.Reparent
    /// changes the child lists and writes it back afterwards if asked, then has
    /// CoreLoop.RefreshActivation update activation.
    /// </summary>
    public enum Space {
        World = 0,
        Self = 1
    }

    public class Transform : Component, IEnumerable {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        protected Transform() {
        }

        // ------------------------------------------------------------------ local values

        public Vector3 localPosition {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Quaternion localRotation {
            get { return m_LocalRotation; }
            set { m_LocalRotation = Quaternion.Normalize(value); }
        }

        public Vector3 localScale {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }

        public Vector3 localEulerAngles {
            get { return m_LocalRotation.eulerAngles; }
            set { m_LocalRotation = Quaternion.Euler(value); }
        }

        // ------------------------------------------------------------------ world values

        public Vector3 position {
            get { return ReferenceEquals(m_Parent, null) ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition); }
            set { m_LocalPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation {
            get { return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set {
                Quaternion world = Quaternion.Normalize(value);
                m_LocalRotation = ReferenceEquals(m_Parent, null) ? world : Quaternion.Normalize(Quaternion.Inverse(m_Parent.rotation) * world);
            }
        }

        public Vector3 eulerAngles {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale {
            get {
                if (ReferenceEquals(m_Parent, null)) {
                    return m_LocalScale;
                }
                // The scale left over once the world rotation is taken out of the world matrix;
                // exact for uniform scales, an approximation for skewed ones, as in Unity.
                Matrix4x4 rotationScale = Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * localToWorldMatrix;
                return new Vector3(rotationScale.m00, rotationScale.m11, rotationScale.m22);
            }
        }

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return ReferenceEquals(m_Parent, null) ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix {
            get {
                Vector3 inverseScale = new Vector3(Inverse(m_LocalScale.x), Inverse(m_LocalScale.y), Inverse(m_LocalScale.z));
                Matrix4x4 local = Matrix4x4.Scale(inverseScale) * Matrix4x4.Rotate(Quaternion.Inverse(m_LocalRotation)) * Matrix4x4.Translate(-m_LocalPosition);
                return ReferenceEquals(m_Parent, null) ? local : local * m_Parent.worldToLocalMatrix;
            }
        }

        private static float Inverse(float value) {
            return value == 0f ? 0f : 1f / value;
        }

        public Vector3 forward {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Vector3 up {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
            this.position = position;
            this.rotation = rotation;
        }

        // ------------------------------------------------------------------ conversions

        public Vector3 TransformPoint(Vector3 position) {
            return localToWorldMatrix.MultiplyPoint3x4(position);
        }

        public Vector3 TransformDirection(Vector3 direction) {
            return rotation * direction;
        }

        public Vector3 InverseTransformVector(Vector3 vector) {
            return worldToLocalMatrix.MultiplyVector(vector);
        }

        public void Rotate(Vector3 eulers) {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo) {
            Quaternion delta = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) {
                localRotation = m_LocalRotation * delta;
            } else {
                rotation = delta * rotation;
            }
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo) {
            if (axis.sqrMagnitude == 0f) {
                return;
            }
            Quaternion delta = Quaternion.AngleAxis(angle, axis.normalized);
            if (relativeTo == Space.Self) {
                rotation = rotation * delta;
            } else {
                rotation = delta * rotation;
            }
        }

        // ------------------------------------------------------------------ hierarchy

        public Transform parent {
            get { return m_Parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform parent) {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays) {
            ThrowIfDestroyed(this, "Transform");
            if (ReferenceEquals(parent, m_Parent)) {
                return;
            }
            if (!ReferenceEquals(parent, null)) {
                if (parent.m_Destroyed) {
                    return;
                }
                for (Transform t = parent; !ReferenceEquals(t, null); t = t.m_Parent) {
                    if (ReferenceEquals(t, this)) {
                        Debug.LogError("Failed to set the parent of '" + name + "': the new parent is the transform itself or one of its children.", this);
                        return;
                    }
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            CoreScenes.Reparent(this, parent, -1);
            if (worldPositionStays) {
                position = worldPosition;
                rotation = worldRotation;
                if (ReferenceEquals(m_Parent, null)) {
                    m_LocalScale = worldScale;
                } else {
                    Vector3 parentScale = m_Parent.lossyScale;
                    m_LocalScale = new Vector3(worldScale.x * Inverse(parentScale.x), worldScale.y * Inverse(parentScale.y), worldScale.z * Inverse(parentScale.z));
                }
            }
            CoreLoop.RefreshActivation(m_GameObject);
        }

        public int childCount {
            get { return m_Children.Count; }
        }

        public Transform GetChild(int index) {
            if (index < 0 || index >= m_Children.Count) {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        // Moves the transform to that place among its parent's children (a scene's roots keep no
        // order here).
        public void SetSiblingIndex(int index) {
            if (!ReferenceEquals(m_Parent, null)) {
                CoreScenes.Reparent(this, m_Parent, index);
            }
        }

        public Transform Find(string n) {
            if (n == null) {
                throw new ArgumentNullException("n");
            }
            Transform current = this;
            foreach (string part in n.Split('/')) {
                if (part.Length == 0) {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children) {
                    if (child.m_GameObject.name == part) {
                        next = child;
                        break;
                    }
                }
                if (next == null) {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator() {
            return new ChildEnumerator(this);
        }

        // Walks the children by index, as Unity's does, so children that move away while it runs
        // are seen as they are at each step.
        private sealed class ChildEnumerator : IEnumerator {
            private readonly Transform m_Outer;
            private int m_Index = -1;

            public ChildEnumerator(Transform outer) {
                m_Outer = outer;
            }

            public object Current {
                get { return m_Outer.GetChild(m_Index); }
            }

            public bool MoveNext() {
                m_Index++;
                return m_Index < m_Outer.childCount;
            }

            public void Reset() {
                m_Index = -1;
            }
        }
    }
}
