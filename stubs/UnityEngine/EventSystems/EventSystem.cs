// Stand-in for UnityEngine.EventSystems.EventSystem (the Unity UI package cannot be had here): the
// current event system (the first enabled one), its selected object (selecting sends deselect to the
// old one and select to the new), and its input modules: each frame every module is updated, the
// first one that is supported and wants to be active becomes the current module (else the first
// supported one), and the current module processes the input.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour {
        private static readonly List<EventSystem> s_EventSystems = new List<EventSystem>();

        private readonly List<BaseInputModule> m_SystemInputModules = new List<BaseInputModule>();
        private BaseInputModule m_CurrentInputModule;
        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private BaseEventData m_DummyData;

        [SerializeField]
        private bool m_sendNavigationEvents = true;

        public static EventSystem current {
            get { return s_EventSystems.Count > 0 ? s_EventSystems[0] : null; }
            // Setting an event system that is not in the list changes nothing and logs nothing in
            // this stub, unlike Unity, which logs an error for it.
            set {
                int index = s_EventSystems.IndexOf(value);
                if (index >= 0) {
                    s_EventSystems.RemoveAt(index);
                    s_EventSystems.Insert(0, value);
                }
            }
        }

        public bool sendNavigationEvents {
            get { return m_sendNavigationEvents; }
            set { m_sendNavigationEvents = value; }
        }

        public BaseInputModule currentInputModule {
            get { return m_CurrentInputModule; }
        }

        public GameObject currentSelectedGameObject {
            get { return m_CurrentSelected; }
        }

        public void UpdateModules() {
            GetComponents(m_SystemInputModules);
            for (int i = m_SystemInputModules.Count - 1; i >= 0; i--) {
                if (m_SystemInputModules[i] == null || !m_SystemInputModules[i].IsActive()) {
                    m_SystemInputModules.RemoveAt(i);
                }
            }
        }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
            if (m_SelectionGuard) {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected == m_CurrentSelected) {
                m_SelectionGuard = false;
                return;
            }
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
            m_CurrentSelected = selected;
            ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            m_SelectionGuard = false;
        }

        public void SetSelectedGameObject(GameObject selected) {
            if (m_DummyData == null) {
                m_DummyData = new BaseEventData(this);
            }
            m_DummyData.Reset();
            SetSelectedGameObject(selected, m_DummyData);
        }

        protected override void OnEnable() {
            base.OnEnable();
            s_EventSystems.Add(this);
        }

        protected override void OnDisable() {
            if (m_CurrentInputModule != null) {
                m_CurrentInputModule.DeactivateModule();
                m_CurrentInputModule = null;
            }
            s_EventSystems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update() {
            if (current != this) {
                return;
            }
            foreach (BaseInputModule module in m_SystemInputModules.ToArray()) {
                if (module != null) {
                    module.UpdateModule();
                }
            }
            if (m_CurrentInputModule != null && !m_SystemInputModules.Contains(m_CurrentInputModule)) {
                ChangeEventModule(null);
            }
            bool changedModule = false;
            foreach (BaseInputModule module in m_SystemInputModules.ToArray()) {
                if (module.IsModuleSupported() && module.ShouldActivateModule()) {
                    if (m_CurrentInputModule != module) {
                        ChangeEventModule(module);
                        changedModule = true;
                    }
                    break;
                }
            }
            if (m_CurrentInputModule == null) {
                foreach (BaseInputModule module in m_SystemInputModules.ToArray()) {
                    if (module.IsModuleSupported()) {
                        ChangeEventModule(module);
                        changedModule = true;
                        break;
                    }
                }
            }
            if (!changedModule && m_CurrentInputModule != null) {
                m_CurrentInputModule.Process();
            }
        }

        private void ChangeEventModule(BaseInputModule module) {
            if (m_CurrentInputModule == module) {
                return;
            }
            if (m_CurrentInputModule != null) {
                m_CurrentInputModule.DeactivateModule();
            }
            if (module != null) {
                module.ActivateModule();
            }
            m_CurrentInputModule = module;
        }
    }
}
