// Stand-in for UnityEngine's RectTransform, DrivenTransformProperties and DrivenRectTransformTracker
// (the Unity engine cannot be had here): a Transform with a rectangle laid out in its parent's
// rectangle. The anchors (0..1 of the parent's rectangle), the pivot (0..1 of its own rectangle) and
// sizeDelta (its size beyond the span of the anchors) give rect; anchoredPosition is the pivot's
// place relative to the anchor reference point (between the anchors, weighted by the pivot) and is
// kept in the transform's localPosition, so setting one is read back through the other. Changing the
// anchors or the pivot keeps anchoredPosition. A RectTransform without a RectTransform parent has
// sizeDelta as its size and its anchoredPosition is its localPosition. Nothing is rendered.
using System;

namespace UnityEngine {
    [Flags]
    public enum DrivenTransformProperties {
        None = 0,
        AnchoredPosition = 1 << 0,
        Anchors = 1 << 1,
        SizeDelta = 1 << 2,
        Pivot = 1 << 3,
        Scale = 1 << 4
    }

    // In Unity the tracker only locks the driven values against editing in the editor; there is no
    // editor here, so adding and clearing change nothing.
    public struct DrivenRectTransformTracker {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) {
        }

        public void Clear() {
        }
    }

    public sealed class RectTransform : Transform {
        private static readonly Vector2 s_Half = new Vector2(0.5f, 0.5f);

        internal Vector2 m_AnchorMin = s_Half;
        internal Vector2 m_AnchorMax = s_Half;
        internal Vector2 m_Pivot = s_Half;
        internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        private RectTransform() {
        }

        public Vector2 anchorMin {
            get { return m_AnchorMin; }
            set { Vector2 kept = anchoredPosition; m_AnchorMin = value; anchoredPosition = kept; }
        }

        public Vector2 anchorMax {
            get { return m_AnchorMax; }
            set { Vector2 kept = anchoredPosition; m_AnchorMax = value; anchoredPosition = kept; }
        }

        public Vector2 pivot {
            get { return m_Pivot; }
            set { Vector2 kept = anchoredPosition; m_Pivot = value; anchoredPosition = kept; }
        }

        public Vector2 sizeDelta {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Vector2 anchoredPosition {
            get {
                Vector2 reference = AnchorReference();
                return new Vector2(m_LocalPosition.x - reference.x, m_LocalPosition.y - reference.y);
            }
            set {
                Vector2 reference = AnchorReference();
                m_LocalPosition = new Vector3(reference.x + value.x, reference.y + value.y, m_LocalPosition.z);
            }
        }

        // The rectangle in this transform's own space (the pivot at the origin).
        public Rect rect {
            get {
                Vector2 size = Size();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        private RectTransform ParentRect() {
            return m_Parent as RectTransform;
        }

        private Vector2 Size() {
            RectTransform parentRect = ParentRect();
            if (ReferenceEquals(parentRect, null)) {
                return m_SizeDelta;
            }
            Rect outer = parentRect.rect;
            return new Vector2(outer.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                outer.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
        }

        // Where anchoredPosition (0, 0) puts the pivot, in the parent's space.
        private Vector2 AnchorReference() {
            RectTransform parentRect = ParentRect();
            if (ReferenceEquals(parentRect, null)) {
                return Vector2.zero;
            }
            Rect outer = parentRect.rect;
            return new Vector2(outer.xMin + outer.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                outer.yMin + outer.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }

        // Pins the rectangle to the parent's left (axis 0) or top (axis 1) edge, inset from it, with
        // that size along the axis (what layout groups do to their children).
        internal void SetInsetAndSizeFromLeftOrTop(int axis, float inset, float size) {
            Vector2 kept = anchoredPosition;
            Vector2 min = m_AnchorMin;
            Vector2 max = m_AnchorMax;
            Vector2 delta = m_SizeDelta;
            if (axis == 0) {
                min.x = 0f;
                max.x = 0f;
                delta.x = size;
                kept.x = inset + size * m_Pivot.x;
            } else {
                min.y = 1f;
                max.y = 1f;
                delta.y = size;
                kept.y = -inset - size * (1f - m_Pivot.y);
            }
            m_AnchorMin = min;
            m_AnchorMax = max;
            m_SizeDelta = delta;
            anchoredPosition = kept;
        }

        // Instantiate copies the layout values with the transform.
        internal void CopyLayoutTo(RectTransform copy) {
            copy.m_AnchorMin = m_AnchorMin;
            copy.m_AnchorMax = m_AnchorMax;
            copy.m_Pivot = m_Pivot;
            copy.m_SizeDelta = m_SizeDelta;
        }
    }
}
