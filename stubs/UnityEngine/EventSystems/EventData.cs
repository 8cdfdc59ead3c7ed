// Stand-in for the UnityEngine.EventSystems event data (the Unity UI package cannot be had here):
// what an event carries to its handlers.

namespace UnityEngine.EventSystems {
    public enum MoveDirection {
        Left,
        Up,
        Right,
        Down,
        None
    }

    public abstract class AbstractEventData {
        protected bool m_Used;

        public virtual void Reset() {
            m_Used = false;
        }

        public virtual bool used {
            get { return m_Used; }
        }
    }

    public class BaseEventData : AbstractEventData {
        public BaseEventData(EventSystem eventSystem) {
        }
    }

    public class AxisEventData : BaseEventData {
        public Vector2 moveVector { get; set; }
        public MoveDirection moveDir { get; set; }

        public AxisEventData(EventSystem eventSystem) : base(eventSystem) {
            moveVector = Vector2.zero;
            moveDir = MoveDirection.None;
        }
    }

    // A pointer's event; nothing here moves a pointer, so it carries no more than the base.
    public class PointerEventData : BaseEventData {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) {
        }
    }
}
