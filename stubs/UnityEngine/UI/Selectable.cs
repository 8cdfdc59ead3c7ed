// Stand-in for UnityEngine.UI's Selectable, Navigation, Button and Slider (the Unity UI package
// cannot be had here). A Selectable keeps whether it is interactable (made not interactable while
// selected, it gives up the event system's selection), and a move event selects its neighbour in
// that direction: the explicit one, or with automatic navigation the enabled, interactable
// selectable that lies most nearly that way from its edge, closer ones first. A Button invokes
// onClick when it is submitted while active and interactable. A Slider keeps its value inside
// its minimum and maximum and invokes onValueChanged whenever the value changes, however it is set; a
// move along its axis steps the value (one tenth of the range) when there is no neighbour that way.
// Nothing is drawn here.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
    [Serializable]
    public struct Navigation {
        [Flags]
        public enum Mode {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode m_Mode;
        [SerializeField]
        private Selectable m_SelectOnUp;
        [SerializeField]
        private Selectable m_SelectOnDown;
        [SerializeField]
        private Selectable m_SelectOnLeft;
        [SerializeField]
        private Selectable m_SelectOnRight;

        public Mode mode { get { return m_Mode; } set { m_Mode = value; } }
        public Selectable selectOnUp { get { return m_SelectOnUp; } set { m_SelectOnUp = value; } }
        public Selectable selectOnDown { get { return m_SelectOnDown; } set { m_SelectOnDown = value; } }
        public Selectable selectOnLeft { get { return m_SelectOnLeft; } set { m_SelectOnLeft = value; } }
        public Selectable selectOnRight { get { return m_SelectOnRight; } set { m_SelectOnRight = value; } }

        public static Navigation defaultNavigation {
            get {
                Navigation navigation = new Navigation();
                navigation.m_Mode = Mode.Automatic;
                return navigation;
            }
        }
    }

    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IMoveHandler {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField]
        private Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField]
        private bool m_Interactable = true;

        public bool interactable {
            get { return m_Interactable; }
            set {
                m_Interactable = value;
                EventSystem current = EventSystem.current;
                if (!value && current != null && current.currentSelectedGameObject == gameObject) {
                    current.SetSelectedGameObject(null);
                }
            }
        }

        /// <summary>
        /// Only the component's own flag counts in this stub. Unity's IsInteractable also returns
        /// false when an enclosing CanvasGroup blocks interaction.
        /// </summary>
        internal bool IsInteractable() {
            return m_Interactable;
        }

        protected override void OnEnable() {
            base.OnEnable();
            s_Selectables.Add(this);
        }

        protected override void OnDisable() {
            s_Selectables.Remove(this);
            base.OnDisable();
        }

        public virtual void OnMove(AxisEventData eventData) {
            switch (eventData.moveDir) {
                case MoveDirection.Right:
                    Navigate(eventData, FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(eventData, FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(eventData, FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(eventData, FindSelectableOnDown());
                    break;
            }
        }

        private void Navigate(AxisEventData eventData, Selectable target) {
            EventSystem current = EventSystem.current;
            if (target != null && target.IsActive() && current != null) {
                current.SetSelectedGameObject(target.gameObject, eventData);
            }
        }

        internal Selectable FindSelectableOnLeft() {
            return FindNeighbour(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1f, 0f, 0f));
        }

        internal Selectable FindSelectableOnRight() {
            return FindNeighbour(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        }

        internal Selectable FindSelectableOnUp() {
            return FindNeighbour(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        }

        internal Selectable FindSelectableOnDown() {
            return FindNeighbour(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);
        }

        private Selectable FindNeighbour(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDirection) {
            if (m_Navigation.mode == Navigation.Mode.Explicit) {
                return explicitTarget;
            }
            if ((m_Navigation.mode & axis) == 0) {
                return null;
            }
            return FindSelectable(transform.rotation * localDirection);
        }

        // The selectable whose centre lies most nearly in that direction from this one's edge
        // (score: the distance along the direction over the squared distance).
        private Selectable FindSelectable(Vector3 direction) {
            direction = direction.normalized;
            Vector3 localDirection = Quaternion.Inverse(transform.rotation) * direction;
            Vector3 from = transform.TransformPoint(PointOnRectEdge(transform as RectTransform, localDirection));
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable other in s_Selectables.ToArray()) {
                if (other == this || other == null || !other.IsInteractable() || other.m_Navigation.mode == Navigation.Mode.None) {
                    continue;
                }
                Vector3 toOther = other.transform.TransformPoint(RectCenter(other.transform as RectTransform)) - from;
                float along = Vector3.Dot(direction, toOther);
                if (along <= 0f) {
                    continue;
                }
                float score = along / toOther.sqrMagnitude;
                if (score > bestScore) {
                    bestScore = score;
                    best = other;
                }
            }
            return best;
        }

        private static Vector3 RectCenter(RectTransform rectTransform) {
            if (rectTransform == null) {
                return Vector3.zero;
            }
            Rect rect = rectTransform.rect;
            return new Vector3(rect.x + rect.width * 0.5f, rect.y + rect.height * 0.5f, 0f);
        }

        private static Vector3 PointOnRectEdge(RectTransform rectTransform, Vector3 direction) {
            if (rectTransform == null) {
                return Vector3.zero;
            }
            float largest = Mathf.Max(Mathf.Abs(direction.x), Mathf.Abs(direction.y));
            if (largest > 0f) {
                direction /= largest;
            }
            Rect rect = rectTransform.rect;
            Vector3 center = RectCenter(rectTransform);
            return new Vector3(center.x + rect.width * direction.x * 0.5f, center.y + rect.height * direction.y * 0.5f, 0f);
        }
    }

    /// <summary>
    /// This stub's Button reacts only to submit events. Unity's Button also implements
    /// IPointerClickHandler, so a left click invokes onClick there. Here a submit invokes onClick
    /// right away, without the pressed-state transition Unity plays.
    /// </summary>
    public class Button : Selectable, ISubmitHandler {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent {
        }

        [SerializeField]
        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnSubmit(BaseEventData eventData) {
            if (!IsActive() || !IsInteractable()) {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    /// <summary>
    /// Unity's Slider has public minValue, maxValue and wholeNumbers. This stub has none of them,
    /// so the range stays at its serialized bounds (0 and 1 by default). Values are never rounded,
    /// and stepSize is always a tenth of the range, never 1. This stub also keeps no fill or handle
    /// visuals in step with the value.
    /// </summary>
    public class Slider : Selectable {
        public enum Direction {
            LeftToRight,
            RightToLeft,
            BottomToTop,
            TopToBottom
        }

        [Serializable]
        public class SliderEvent : UnityEvent<float> {
        }

        [SerializeField]
        private Direction m_Direction = Direction.LeftToRight;
        [SerializeField]
        private float m_MinValue = 0f;
        [SerializeField]
        private float m_MaxValue = 1f;
        [SerializeField]
        protected float m_Value;
        [SerializeField]
        private SliderEvent m_OnValueChanged = new SliderEvent();

        public Direction direction {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        public virtual float value {
            get { return m_Value; }
            set { Set(value); }
        }

        public float normalizedValue {
            get {
                if (Mathf.Approximately(m_MinValue, m_MaxValue)) {
                    return 0f;
                }
                return Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        public SliderEvent onValueChanged {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        private float stepSize {
            get { return (m_MaxValue - m_MinValue) * 0.1f; }
        }

        private bool horizontal {
            get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft; }
        }

        private bool reversed {
            get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; }
        }

        protected override void OnEnable() {
            base.OnEnable();
            Set(m_Value, false);
        }

        private float ClampValue(float input) {
            return Mathf.Clamp(input, m_MinValue, m_MaxValue);
        }

        protected virtual void Set(float input, bool sendCallback = true) {
            float newValue = ClampValue(input);
            if (m_Value == newValue) {
                return;
            }
            m_Value = newValue;
            if (sendCallback) {
                m_OnValueChanged.Invoke(newValue);
            }
        }

        public override void OnMove(AxisEventData eventData) {
            if (!IsActive() || !IsInteractable()) {
                base.OnMove(eventData);
                return;
            }
            switch (eventData.moveDir) {
                case MoveDirection.Left:
                    if (horizontal && FindSelectableOnLeft() == null) {
                        Set(reversed ? value + stepSize : value - stepSize);
                    } else {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Right:
                    if (horizontal && FindSelectableOnRight() == null) {
                        Set(reversed ? value - stepSize : value + stepSize);
                    } else {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Up:
                    if (!horizontal && FindSelectableOnUp() == null) {
                        Set(reversed ? value - stepSize : value + stepSize);
                    } else {
                        base.OnMove(eventData);
                    }
                    break;
                case MoveDirection.Down:
                    if (!horizontal && FindSelectableOnDown() == null) {
                        Set(reversed ? value + stepSize : value - stepSize);
                    } else {
                        base.OnMove(eventData);
                    }
                    break;
            }
        }
    }
}
