// Stand-in for UnityEngine.EventSystems.ExecuteEvents and the handler interfaces the input module
// sends to (the Unity UI package cannot be had here): Execute hands the event to every component of
// the target object that implements the handler and is active and enabled.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler {
    }

    public interface ISelectHandler : IEventSystemHandler {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler {
        void OnDeselect(BaseEventData eventData);
    }

    public interface IUpdateSelectedHandler : IEventSystemHandler {
        void OnUpdateSelected(BaseEventData eventData);
    }

    public interface IMoveHandler : IEventSystemHandler {
        void OnMove(AxisEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ICancelHandler : IEventSystemHandler {
        void OnCancel(BaseEventData eventData);
    }

    public static class ExecuteEvents {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class {
            T result = data as T;
            if (result == null) {
                throw new System.ArgumentException("Invalid type: " + data.GetType() + " passed to event expecting " + typeof(T));
            }
            return result;
        }

        public static EventFunction<ISelectHandler> selectHandler {
            get { return (handler, eventData) => handler.OnSelect(eventData); }
        }

        public static EventFunction<IDeselectHandler> deselectHandler {
            get { return (handler, eventData) => handler.OnDeselect(eventData); }
        }

        public static EventFunction<IUpdateSelectedHandler> updateSelectedHandler {
            get { return (handler, eventData) => handler.OnUpdateSelected(eventData); }
        }

        public static EventFunction<IMoveHandler> moveHandler {
            get { return (handler, eventData) => handler.OnMove(ValidateEventData<AxisEventData>(eventData)); }
        }

        public static EventFunction<ISubmitHandler> submitHandler {
            get { return (handler, eventData) => handler.OnSubmit(eventData); }
        }

        public static EventFunction<ICancelHandler> cancelHandler {
            get { return (handler, eventData) => handler.OnCancel(eventData); }
        }

        // True when some component handled it; an exception in one handler is logged and the
        // others still get the event.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
            if (target == null) {
                return false;
            }
            // Nothing checks whether the target object is active, so a component that is not a
            // Behaviour still gets the event on an inactive object in this stub, unlike Unity,
            // which sends nothing to an object that is inactive in the hierarchy.
            List<T> handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>()) {
                if (!(component is T)) {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled) {
                    continue;
                }
                handlers.Add((T)(object)component);
            }
            foreach (T handler in handlers) {
                try {
                    functor(handler, eventData);
                } catch (System.Exception e) {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }
    }
}
