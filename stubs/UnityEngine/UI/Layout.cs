// Stand-in for UnityEngine.UI's layout system: ILayoutElement, ILayoutController, ILayoutGroup,
// LayoutGroup and LayoutRebuilder (the Unity UI package cannot be had here). A layout group places
// its active RectTransform children (rectChildren, gathered when the horizontal input is
// calculated); SetChildAlongAxis pins a child to the left (axis 0) or top (axis 1) edge with an
// inset and a size. LayoutRebuilder.ForceRebuildLayoutImmediate runs a layout pass over a
// RectTransform's hierarchy as Unity does: the horizontal inputs bottom-up, the horizontal layout
// top-down, then the same for vertical. Unity also rebuilds dirty layouts before drawing; nothing is
// drawn here, so a layout is only rebuilt when forced.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    public interface ILayoutElement {
        void CalculateLayoutInputHorizontal();

        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController {
        void SetLayoutHorizontal();

        void SetLayoutVertical();
    }

    public interface ILayoutGroup : ILayoutController {
    }

    [DisallowMultipleComponent]
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup {
        private readonly List<RectTransform> m_RectChildren = new List<RectTransform>();
        protected DrivenRectTransformTracker m_Tracker;

        protected RectTransform rectTransform {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren {
            get { return m_RectChildren; }
        }

        public virtual void CalculateLayoutInputHorizontal() {
            m_RectChildren.Clear();
            RectTransform self = rectTransform;
            if (self == null) {
                return;
            }
            for (int i = 0; i < self.childCount; i++) {
                RectTransform child = self.GetChild(i) as RectTransform;
                if (child != null && child.gameObject.activeInHierarchy) {
                    m_RectChildren.Add(child);
                }
            }
            m_Tracker.Clear();
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected override void OnDisable() {
            m_Tracker.Clear();
            base.OnDisable();
        }

        protected void SetChildAlongAxis(RectTransform rect, int axis, float pos, float size) {
            if (rect == null) {
                return;
            }
            m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);
            rect.SetInsetAndSizeFromLeftOrTop(axis, pos, size);
        }
    }

    public static class LayoutRebuilder {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) {
            if (layoutRoot == null) {
                return;
            }
            List<Component> elements = new List<Component>();
            Collect(layoutRoot, elements);
            // Bottom-up (children before parents) for the inputs, top-down for the layout.
            for (int i = elements.Count - 1; i >= 0; i--) {
                if (elements[i] is ILayoutElement) {
                    ((ILayoutElement)elements[i]).CalculateLayoutInputHorizontal();
                }
            }
            foreach (Component element in elements) {
                if (element is ILayoutController) {
                    ((ILayoutController)element).SetLayoutHorizontal();
                }
            }
            for (int i = elements.Count - 1; i >= 0; i--) {
                if (elements[i] is ILayoutElement) {
                    ((ILayoutElement)elements[i]).CalculateLayoutInputVertical();
                }
            }
            foreach (Component element in elements) {
                if (element is ILayoutController) {
                    ((ILayoutController)element).SetLayoutVertical();
                }
            }
        }

        // The active layout components of the hierarchy, parents before their children.
        private static void Collect(Transform node, List<Component> elements) {
            if (!node.gameObject.activeInHierarchy) {
                return;
            }
            foreach (Component component in node.GetComponents<Component>()) {
                Behaviour behaviour = component as Behaviour;
                if ((component is ILayoutElement || component is ILayoutController) && (behaviour == null || behaviour.isActiveAndEnabled)) {
                    elements.Add(component);
                }
            }
            for (int i = 0; i < node.childCount; i++) {
                Collect(node.GetChild(i), elements);
            }
        }
    }
}
