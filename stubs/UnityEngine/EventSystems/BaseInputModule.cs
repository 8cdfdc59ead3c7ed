// Stand-in for UnityEngine.EventSystems.BaseInputModule (the Unity UI package cannot be had here):
// an input module on the event system's object; enabling or disabling it updates the event
// system's module list, and the event system calls Process on the current module each frame.

namespace UnityEngine.EventSystems {
    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour {
        private AxisEventData m_AxisEventData;
        private BaseEventData m_BaseEventData;
        private EventSystem m_EventSystem;

        protected EventSystem eventSystem {
            get { return m_EventSystem; }
        }

        protected override void OnEnable() {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
            if (m_EventSystem != null) {
                m_EventSystem.UpdateModules();
            }
        }

        protected override void OnDisable() {
            if (m_EventSystem != null) {
                m_EventSystem.UpdateModules();
            }
            base.OnDisable();
        }

        public abstract void Process();

        public virtual bool IsModuleSupported() {
            return true;
        }

        public virtual bool ShouldActivateModule() {
            return enabled && gameObject.activeInHierarchy;
        }

        public virtual void DeactivateModule() {
        }

        public virtual void ActivateModule() {
        }

        public virtual void UpdateModule() {
        }

        // The direction the larger component of (x, y) points to, None inside the dead zone.
        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone) {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) {
                return MoveDirection.None;
            }
            if (Mathf.Abs(x) > Mathf.Abs(y)) {
                return x > 0f ? MoveDirection.Right : MoveDirection.Left;
            }
            return y > 0f ? MoveDirection.Up : MoveDirection.Down;
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone) {
            if (m_AxisEventData == null) {
                m_AxisEventData = new AxisEventData(eventSystem);
            }
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData() {
            if (m_BaseEventData == null) {
                m_BaseEventData = new BaseEventData(eventSystem);
            }
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }
    }
}
