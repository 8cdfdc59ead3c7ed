// Stand-in for the Unity player's frame loop and script messages (the Unity engine cannot be had
// here). Like the player: Awake (on active objects, enabled or not) and OnEnable when a behaviour
// is created or its object activated, Start before its first update (an IEnumerator Start runs as
// a coroutine), then each frame: async operations, FixedUpdate at fixed steps as the scaled time
// allows (then the physics step and WaitForFixedUpdate), Update, coroutines, LateUpdate,
// WaitForEndOfFrame, and the destroys of the frame (OnDisable, OnDestroy). Messages are found by
// reflection at any access level, in the order given by [DefaultExecutionOrder]; an exception in
// one is logged through Debug.LogException and the loop goes on.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace UnityEngine {
    // The messages one script type answers, found once per type.
    internal sealed class MessageTable {
        private static readonly ConcurrentDictionary<Type, MessageTable> s_Tables = new ConcurrentDictionary<Type, MessageTable>();

        internal readonly MethodInfo Awake;
        internal readonly MethodInfo OnEnable;
        internal readonly MethodInfo Start;
        internal readonly MethodInfo FixedUpdate;
        internal readonly MethodInfo Update;
        internal readonly MethodInfo LateUpdate;
        internal readonly MethodInfo OnDisable;
        internal readonly MethodInfo OnDestroy;
        internal readonly MethodInfo OnApplicationQuit;
        internal readonly bool HasLoopMessages;
        internal readonly int Order;

        private MessageTable(Type type) {
            Awake = FindMessage(type, "Awake", null);
            OnEnable = FindMessage(type, "OnEnable", null);
            Start = FindMessage(type, "Start", null);
            FixedUpdate = FindMessage(type, "FixedUpdate", null);
            Update = FindMessage(type, "Update", null);
            LateUpdate = FindMessage(type, "LateUpdate", null);
            OnDisable = FindMessage(type, "OnDisable", null);
            OnDestroy = FindMessage(type, "OnDestroy", null);
            OnApplicationQuit = FindMessage(type, "OnApplicationQuit", null);
            HasLoopMessages = Start != null || FixedUpdate != null || Update != null || LateUpdate != null;
            DefaultExecutionOrder order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
            Order = order == null ? 0 : order.order;
        }

        internal static MessageTable Get(Type type) {
            return s_Tables.GetOrAdd(type, t => new MessageTable(t));
        }

        // The most derived method of that name, at any access level, that takes no parameter or
        // the one value given (a null value fits any reference parameter).
        internal static MethodInfo FindMessage(Type type, string name, object value) {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(Object); t = t.BaseType) {
                MethodInfo withoutParameter = null;
                MethodInfo withParameter = null;
                foreach (MethodInfo method in t.GetMethods(flags)) {
                    if (method.Name != name || method.IsGenericMethodDefinition) {
                        continue;
                    }
                    ParameterInfo[] parameters = method.GetParameters();
                    if (parameters.Length == 0) {
                        withoutParameter = method;
                    } else if (parameters.Length == 1 && !IsLoopMessage(name)) {
                        Type parameterType = parameters[0].ParameterType;
                        if (value != null ? parameterType.IsInstanceOfType(value) : IsNullable(parameterType)) {
                            withParameter = method;
                        }
                    }
                }
                if (value != null && withParameter != null) {
                    return withParameter;
                }
                if (withoutParameter != null) {
                    return withoutParameter;
                }
                if (withParameter != null) {
                    return withParameter;
                }
            }
            return null;
        }

        private static bool IsNullable(Type type) {
            return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
        }

        private static bool IsLoopMessage(string name) {
            switch (name) {
                case "Awake":
                case "OnEnable":
                case "Start":
                case "FixedUpdate":
                case "Update":
                case "LateUpdate":
                case "OnDisable":
                case "OnDestroy":
                case "OnApplicationQuit":
                    return true;
                default:
                    return false;
            }
        }
    }

    internal static class CoreLoop {
        internal enum WaitKind {
            None,
            NextFrame,
            Seconds,
            Operation,
            FixedUpdate,
            EndOfFrame,
            Coroutine,
            Child
        }

        private enum Phase {
            FixedUpdate,
            Update,
            LateUpdate
        }

        // Behaviours with Start or an update message, sorted by execution order, then creation.
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static bool s_BehavioursHaveDead;
        private static long s_NextSequence;
        private static readonly List<Behaviour> s_StartQueue = new List<Behaviour>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, double>> s_TimedDestroys = new List<KeyValuePair<Object, double>>();
        private static readonly List<Coroutine> s_FrameWaits = new List<Coroutine>();
        private static readonly List<Coroutine> s_FixedWaits = new List<Coroutine>();
        private static readonly List<Coroutine> s_EndOfFrameWaits = new List<Coroutine>();
        private static readonly List<AsyncOperation> s_Operations = new List<AsyncOperation>();
        private static bool s_RuntimeInitializersRun;
        internal static bool s_QuitRequested;
        private static bool s_QuitHandled;

        private static readonly Comparison<Behaviour> s_ByOrder = (a, b) => {
            int order = a.m_Messages.Order.CompareTo(b.m_Messages.Order);
            return order != 0 ? order : a.m_Sequence.CompareTo(b.m_Sequence);
        };

        // ------------------------------------------------------------------ creation

        internal static object Construct(Type type) {
            try {
                return Activator.CreateInstance(type, true);
            } catch (TargetInvocationException e) when (e.InnerException != null) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            } catch (MissingMethodException) {
                // No parameterless constructor: made without one, as the engine's serializer does.
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        // Gives a new component its place in the loop, without sending anything yet.
        internal static void RegisterComponent(Component component) {
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null) {
                return;
            }
            behaviour.m_Messages = MessageTable.Get(behaviour.GetType());
            behaviour.m_Sequence = ++s_NextSequence;
            if (behaviour.m_Messages.HasLoopMessages) {
                int index = s_Behaviours.BinarySearch(behaviour, Comparer<Behaviour>.Create(s_ByOrder));
                s_Behaviours.Insert(index < 0 ? ~index : index, behaviour);
            }
        }

        internal static void OnComponentAdded(Component component) {
            RegisterComponent(component);
            if (component.m_GameObject.m_ActiveInHierarchy) {
                ActivateComponent(component);
            }
        }

        internal static Transform ReplaceTransform(GameObject go, Type transformType) {
            Transform old = go.m_Transform;
            Transform replacement = (Transform)Construct(transformType);
            replacement.m_GameObject = go;
            replacement.m_LocalPosition = old.m_LocalPosition;
            replacement.m_LocalRotation = old.m_LocalRotation;
            replacement.m_LocalScale = old.m_LocalScale;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children.AddRange(old.m_Children);
            foreach (Transform child in old.m_Children) {
                child.m_Parent = replacement;
            }
            if (!ReferenceEquals(old.m_Parent, null)) {
                List<Transform> siblings = old.m_Parent.m_Children;
                siblings[siblings.IndexOf(old)] = replacement;
            }
            go.m_Components[go.m_Components.IndexOf(old)] = replacement;
            go.m_Transform = replacement;
            old.m_Destroyed = true;
            RegisterComponent(replacement);
            return replacement;
        }

        // ------------------------------------------------------------------ messages

        internal static void CallMessage(Object target, MethodInfo method, object[] args) {
            if (method == null) {
                return;
            }
            try {
                method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            } catch (Exception e) {
                Debug.LogException(e, target);
            }
        }

        private static void CallStart(Behaviour behaviour) {
            MethodInfo start = behaviour.m_Messages.Start;
            if (start == null) {
                return;
            }
            object result;
            try {
                result = start.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            } catch (Exception e) {
                Debug.LogException(e, behaviour);
                return;
            }
            IEnumerator routine = result as IEnumerator;
            MonoBehaviour mono = behaviour as MonoBehaviour;
            if (routine != null && mono != null && !mono.m_Destroyed && mono.m_GameObject.m_ActiveInHierarchy) {
                StartCoroutine(mono, routine, "Start");
            }
        }

        // Awake once, then OnEnable if enabled; for a component whose object is active.
        private static void ActivateComponent(Component component) {
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null || behaviour.m_Destroyed || behaviour.m_Dying) {
                return;
            }
            if (!behaviour.m_Awoken) {
                behaviour.m_Awoken = true;
                CallMessage(behaviour, behaviour.m_Messages.Awake, null);
                if (behaviour.m_Destroyed || behaviour.m_Dying || !behaviour.m_GameObject.m_ActiveInHierarchy) {
                    return;
                }
            }
            if (behaviour.m_Enabled && !behaviour.m_EnableSent) {
                SendEnable(behaviour);
            }
        }

        private static void SendEnable(Behaviour behaviour) {
            behaviour.m_EnableSent = true;
            if (!behaviour.m_Started && !behaviour.m_StartQueued && behaviour.m_Messages.HasLoopMessages) {
                behaviour.m_StartQueued = true;
                s_StartQueue.Add(behaviour);
            }
            CallMessage(behaviour, behaviour.m_Messages.OnEnable, null);
        }

        private static void SendDisable(Behaviour behaviour) {
            if (!behaviour.m_EnableSent) {
                return;
            }
            behaviour.m_EnableSent = false;
            CallMessage(behaviour, behaviour.m_Messages.OnDisable, null);
        }

        internal static void OnEnabledChanged(Behaviour behaviour) {
            if (behaviour.m_Destroyed || behaviour.m_Dying || ReferenceEquals(behaviour.m_GameObject, null) || behaviour.m_Messages == null) {
                return;
            }
            if (behaviour.m_Enabled) {
                if (behaviour.m_Awoken && !behaviour.m_EnableSent && behaviour.m_GameObject.m_ActiveInHierarchy) {
                    SendEnable(behaviour);
                }
            } else {
                SendDisable(behaviour);
            }
        }

        // Brings the object's (and its children's) active state in the hierarchy up to date and
        // sends Awake/OnEnable or OnDisable to the behaviours whose state changed.
        internal static void RefreshActivation(GameObject go) {
            if (go.m_Destroyed) {
                return;
            }
            Transform parent = go.m_Transform.m_Parent;
            bool parentActive = ReferenceEquals(parent, null) || parent.m_GameObject.m_ActiveInHierarchy;
            bool now = go.m_ActiveSelf && parentActive && !go.m_Dying;
            if (now == go.m_ActiveInHierarchy) {
                return;
            }
            List<GameObject> changed = new List<GameObject>();
            SetActiveInHierarchy(go, now, changed);
            foreach (GameObject g in changed) {
                if (g.m_Destroyed || g.m_ActiveInHierarchy != now) {
                    continue;
                }
                foreach (Component component in g.m_Components.ToArray()) {
                    if (g.m_ActiveInHierarchy != now) {
                        break;
                    }
                    if (now) {
                        ActivateComponent(component);
                    } else {
                        DeactivateComponent(component);
                    }
                }
            }
        }

        private static void SetActiveInHierarchy(GameObject go, bool value, List<GameObject> changed) {
            go.m_ActiveInHierarchy = value;
            changed.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) {
                GameObject childObject = child.m_GameObject;
                bool childValue = value && childObject.m_ActiveSelf && !childObject.m_Dying;
                if (childObject.m_ActiveInHierarchy != childValue) {
                    SetActiveInHierarchy(childObject, childValue, changed);
                }
            }
        }

        private static void DeactivateComponent(Component component) {
            Behaviour behaviour = component as Behaviour;
            if (behaviour == null || behaviour.m_Destroyed) {
                return;
            }
            SendDisable(behaviour);
            MonoBehaviour mono = behaviour as MonoBehaviour;
            if (mono != null) {
                StopAllCoroutines(mono);
            }
        }

        internal static void AwakenScriptableObject(ScriptableObject instance) {
            MessageTable messages = MessageTable.Get(instance.GetType());
            instance.m_Awoken = true;
            CallMessage(instance, messages.Awake, null);
            if (instance.m_Destroyed || instance.m_Dying) {
                return;
            }
            instance.m_EnableSent = true;
            CallMessage(instance, messages.OnEnable, null);
        }

        // ------------------------------------------------------------------ destruction

        internal static void QueueDestroy(Object obj) {
            s_DestroyQueue.Add(obj);
        }

        internal static void ScheduleDestroy(Object obj, double time) {
            s_TimedDestroys.Add(new KeyValuePair<Object, double>(obj, time));
        }

        internal static void DestroyNow(Object obj) {
            if (obj.m_Destroyed || obj.m_Dying) {
                return;
            }
            GameObject go = obj as GameObject;
            if (go != null) {
                DestroyGameObject(go);
                return;
            }
            Component component = obj as Component;
            if (component != null) {
                DestroyComponent(component);
                return;
            }
            ScriptableObject scriptable = obj as ScriptableObject;
            if (scriptable != null) {
                scriptable.m_Dying = true;
                MessageTable messages = MessageTable.Get(scriptable.GetType());
                if (scriptable.m_EnableSent) {
                    scriptable.m_EnableSent = false;
                    CallMessage(scriptable, messages.OnDisable, null);
                }
                if (scriptable.m_Awoken) {
                    CallMessage(scriptable, messages.OnDestroy, null);
                }
                scriptable.m_Destroyed = true;
                CoreScenes.UnregisterScriptableObject(scriptable);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go) {
            List<GameObject> subtree = new List<GameObject>();
            CollectSubtree(go, subtree);
            foreach (GameObject g in subtree) {
                g.m_Dying = true;
            }
            // As when deactivated: OnDisable to what was enabled, coroutines stopped.
            if (go.m_ActiveInHierarchy) {
                foreach (GameObject g in subtree) {
                    g.m_ActiveInHierarchy = false;
                }
                foreach (GameObject g in subtree) {
                    foreach (Component component in g.m_Components.ToArray()) {
                        DeactivateComponent(component);
                    }
                }
            }
            foreach (GameObject g in subtree) {
                foreach (Component component in g.m_Components.ToArray()) {
                    Behaviour behaviour = component as Behaviour;
                    if (behaviour != null && behaviour.m_Awoken && !behaviour.m_Destroyed && behaviour.m_Messages != null) {
                        behaviour.m_Dying = true;
                        CallMessage(behaviour, behaviour.m_Messages.OnDestroy, null);
                    }
                }
            }
            CoreScenes.Detach(go);
            subtree.Clear();
            CollectSubtree(go, subtree);
            foreach (GameObject g in subtree) {
                foreach (Component component in g.m_Components) {
                    MarkDestroyed(component);
                }
                g.m_ActiveInHierarchy = false;
                g.m_Destroyed = true;
            }
        }

        private static void CollectSubtree(GameObject go, List<GameObject> result) {
            result.Add(go);
            foreach (Transform child in go.m_Transform.m_Children) {
                CollectSubtree(child.m_GameObject, result);
            }
        }

        private static void DestroyComponent(Component component) {
            GameObject go = component.m_GameObject;
            if (ReferenceEquals(go, null)) {
                component.m_Destroyed = true;
                return;
            }
            foreach (Component other in go.m_Components) {
                if (ReferenceEquals(other, component) || other.m_Destroyed || other.m_Dying) {
                    continue;
                }
                foreach (RequireComponent require in other.GetType().GetCustomAttributes(typeof(RequireComponent), true)) {
                    foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 }) {
                        if (required != null && required.IsInstanceOfType(component) && CountOf(go, required) < 2) {
                            Debug.LogError("Can't remove " + component.GetType().Name + " because " + other.GetType().Name + " (Script) depends on it", component);
                            return;
                        }
                    }
                }
            }
            component.m_Dying = true;
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null && behaviour.m_Messages != null) {
                DeactivateComponent(behaviour);
                if (behaviour.m_Awoken) {
                    CallMessage(behaviour, behaviour.m_Messages.OnDestroy, null);
                }
            }
            go.m_Components.Remove(component);
            MarkDestroyed(component);
        }

        private static int CountOf(GameObject go, Type type) {
            int count = 0;
            foreach (Component c in go.m_Components) {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) {
                    count++;
                }
            }
            return count;
        }

        private static void MarkDestroyed(Component component) {
            component.m_Destroyed = true;
            MonoBehaviour mono = component as MonoBehaviour;
            if (mono != null) {
                StopAllCoroutines(mono);
            }
            Behaviour behaviour = component as Behaviour;
            if (behaviour != null) {
                behaviour.m_EnableSent = false;
                if (behaviour.m_Messages != null && behaviour.m_Messages.HasLoopMessages) {
                    s_BehavioursHaveDead = true;
                }
            }
        }

        private static void ProcessDestroys() {
            if (s_TimedDestroys.Count > 0) {
                double now = Time.s_Time;
                KeyValuePair<Object, double>[] timed = s_TimedDestroys.ToArray();
                s_TimedDestroys.Clear();
                foreach (KeyValuePair<Object, double> entry in timed) {
                    if (entry.Value <= now) {
                        Object.Destroy(entry.Key);
                    } else {
                        s_TimedDestroys.Add(entry);
                    }
                }
            }
            int passes = 0;
            while (s_DestroyQueue.Count > 0 && passes++ < 100) {
                Object[] batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object obj in batch) {
                    obj.m_DestroyPending = false;
                    DestroyNow(obj);
                }
            }
            if (s_BehavioursHaveDead) {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                s_BehavioursHaveDead = false;
            }
        }

        // ------------------------------------------------------------------ coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName) {
            Coroutine coroutine = new Coroutine();
            coroutine.m_Owner = owner;
            coroutine.m_Routine = routine;
            owner.m_Coroutines.Add(coroutine);
            Resume(coroutine);
            return coroutine;
        }

        // Runs the coroutine to its next yield and files it under what it waits for; a yield that
        // needs no waiting (a finished Coroutine or nested enumerator) goes straight on.
        private static void Resume(Coroutine coroutine) {
            if (coroutine.m_Done || coroutine.m_Running) {
                return;
            }
            coroutine.m_Running = true;
            try {
                while (true) {
                    coroutine.m_Wait = WaitKind.None;
                    bool moved;
                    try {
                        moved = coroutine.m_Routine.MoveNext();
                    } catch (Exception e) {
                        coroutine.m_Running = false;
                        Debug.LogException(e, coroutine.m_Owner);
                        Fail(coroutine);
                        return;
                    }
                    if (coroutine.m_Done) {
                        return;
                    }
                    if (!moved) {
                        coroutine.m_Running = false;
                        Finish(coroutine);
                        return;
                    }
                    if (Schedule(coroutine, coroutine.m_Routine.Current)) {
                        return;
                    }
                }
            } finally {
                coroutine.m_Running = false;
            }
        }

        // True when the coroutine now waits; false when it goes straight on.
        private static bool Schedule(Coroutine coroutine, object yielded) {
            if (yielded == null) {
                WaitFrames(coroutine, WaitKind.NextFrame);
                return true;
            }
            WaitForSeconds seconds = yielded as WaitForSeconds;
            if (seconds != null) {
                coroutine.m_WaitUntil = Time.timeAsDouble + seconds.m_Seconds;
                WaitFrames(coroutine, WaitKind.Seconds);
                return true;
            }
            if (yielded is WaitForFixedUpdate) {
                coroutine.m_Wait = WaitKind.FixedUpdate;
                s_FixedWaits.Add(coroutine);
                return true;
            }
            if (yielded is WaitForEndOfFrame) {
                coroutine.m_Wait = WaitKind.EndOfFrame;
                s_EndOfFrameWaits.Add(coroutine);
                return true;
            }
            Coroutine other = yielded as Coroutine;
            if (other != null) {
                if (other.m_Done || ReferenceEquals(other, coroutine)) {
                    return false;
                }
                if (other.m_Waiters == null) {
                    other.m_Waiters = new List<Coroutine>();
                }
                other.m_Waiters.Add(coroutine);
                coroutine.m_Wait = WaitKind.Coroutine;
                return true;
            }
            AsyncOperation operation = yielded as AsyncOperation;
            if (operation != null) {
                coroutine.m_WaitOperation = operation;
                WaitFrames(coroutine, WaitKind.Operation);
                return true;
            }
            IEnumerator nested = yielded as IEnumerator;
            if (nested != null) {
                Coroutine child = new Coroutine();
                child.m_Owner = coroutine.m_Owner;
                child.m_Routine = nested;
                child.m_Parent = coroutine;
                coroutine.m_Child = child;
                coroutine.m_Wait = WaitKind.Child;
                coroutine.m_Owner.m_Coroutines.Add(child);
                Resume(child);
                if (coroutine.m_Done) {
                    return true;
                }
                if (child.m_Done) {
                    coroutine.m_Child = null;
                    return false;
                }
                return true;
            }
            // Any other value waits one frame, as in Unity.
            WaitFrames(coroutine, WaitKind.NextFrame);
            return true;
        }

        private static void WaitFrames(Coroutine coroutine, WaitKind kind) {
            coroutine.m_Wait = kind;
            coroutine.m_WaitFrame = Time.s_FrameCount;
            s_FrameWaits.Add(coroutine);
        }

        private static void Finish(Coroutine coroutine) {
            coroutine.m_Done = true;
            coroutine.m_Owner.m_Coroutines.Remove(coroutine);
            Coroutine parent = coroutine.m_Parent;
            if (parent != null && ReferenceEquals(parent.m_Child, coroutine)) {
                parent.m_Child = null;
                if (!parent.m_Running && !parent.m_Done) {
                    Resume(parent);
                }
            }
            ResumeWaiters(coroutine);
        }

        // An exception ends the coroutine and every coroutine whose nested enumerator it was, as
        // the exception would if the enumerators called each other.
        private static void Fail(Coroutine coroutine) {
            Coroutine current = coroutine;
            while (current != null) {
                current.m_Done = true;
                current.m_Child = null;
                current.m_Owner.m_Coroutines.Remove(current);
                if (current.m_Parent == null) {
                    ResumeWaiters(current);
                }
                current = current.m_Parent;
            }
        }

        private static void ResumeWaiters(Coroutine coroutine) {
            if (coroutine.m_Waiters == null) {
                return;
            }
            Coroutine[] waiters = coroutine.m_Waiters.ToArray();
            coroutine.m_Waiters = null;
            foreach (Coroutine waiter in waiters) {
                if (!waiter.m_Done && waiter.m_Wait == WaitKind.Coroutine) {
                    Resume(waiter);
                }
            }
        }

        internal static void StopCoroutine(Coroutine coroutine) {
            if (coroutine.m_Done) {
                return;
            }
            coroutine.m_Done = true;
            if (coroutine.m_Owner != null) {
                coroutine.m_Owner.m_Coroutines.Remove(coroutine);
            }
            Coroutine child = coroutine.m_Child;
            coroutine.m_Child = null;
            if (child != null) {
                StopCoroutine(child);
            }
        }

        internal static void StopAllCoroutines(MonoBehaviour owner) {
            if (owner.m_Coroutines.Count == 0) {
                return;
            }
            foreach (Coroutine coroutine in owner.m_Coroutines.ToArray()) {
                StopCoroutine(coroutine);
            }
            owner.m_Coroutines.Clear();
        }

        private static void ResumeFrameWaits() {
            if (s_FrameWaits.Count == 0) {
                return;
            }
            Coroutine[] batch = s_FrameWaits.ToArray();
            s_FrameWaits.Clear();
            int frame = Time.s_FrameCount;
            double time = Time.s_Time;
            foreach (Coroutine coroutine in batch) {
                if (coroutine.m_Done) {
                    continue;
                }
                bool ready = frame > coroutine.m_WaitFrame;
                if (ready && coroutine.m_Wait == WaitKind.Seconds) {
                    ready = time >= coroutine.m_WaitUntil;
                } else if (ready && coroutine.m_Wait == WaitKind.Operation) {
                    ready = coroutine.m_WaitOperation.isDone;
                }
                if (ready) {
                    coroutine.m_WaitOperation = null;
                    Resume(coroutine);
                } else {
                    s_FrameWaits.Add(coroutine);
                }
            }
        }

        private static void ResumeList(List<Coroutine> list, WaitKind kind) {
            if (list.Count == 0) {
                return;
            }
            Coroutine[] batch = list.ToArray();
            list.Clear();
            foreach (Coroutine coroutine in batch) {
                if (!coroutine.m_Done && coroutine.m_Wait == kind) {
                    Resume(coroutine);
                }
            }
        }

        // ------------------------------------------------------------------ async operations

        internal static void AddOperation(AsyncOperation operation) {
            s_Operations.Add(operation);
        }

        private static void RunOperations() {
            if (s_Operations.Count == 0) {
                return;
            }
            AsyncOperation[] batch = s_Operations.ToArray();
            bool sceneQueueBlocked = false;
            foreach (AsyncOperation operation in batch) {
                bool isSceneOperation = operation is CoreScenes.SceneOperation;
                if (isSceneOperation && sceneQueueBlocked) {
                    continue;
                }
                bool done;
                try {
                    done = operation.m_Step == null || operation.m_Step(operation);
                } catch (Exception e) {
                    Debug.LogException(e);
                    done = true;
                }
                if (done) {
                    s_Operations.Remove(operation);
                    operation.Complete();
                } else if (isSceneOperation) {
                    // Scenes load one after the other: one held back holds back the rest.
                    sceneQueueBlocked = true;
                }
            }
        }

        // ------------------------------------------------------------------ the frame

        internal static void Step(float deltaTime) {
            if (!s_RuntimeInitializersRun) {
                s_RuntimeInitializersRun = true;
                // Every [RuntimeInitializeOnLoadMethod] method runs here, at the first Step,
                // whatever its load type, and the load type only sets the order among them; Unity
                // instead runs each load type at its own point of start-up, with AfterSceneLoad
                // methods only after the first scene has loaded.
                RunRuntimeInitializers();
            }
            Time.BeginFrame(deltaTime);
            RunOperations();
            RunStarts();
            while (Time.s_FixedTime + Time.s_FixedDeltaTime <= Time.s_Time + 1e-6) {
                Time.s_FixedTime += Time.s_FixedDeltaTime;
                Time.s_InFixedTimeStep = true;
                try {
                    RunPhase(Phase.FixedUpdate);
                    if (Physics.autoSimulation) {
                        Physics.Simulate(Time.s_FixedDeltaTime);
                    }
                    ResumeList(s_FixedWaits, WaitKind.FixedUpdate);
                } finally {
                    Time.s_InFixedTimeStep = false;
                }
                RunStarts();
            }
            RunStarts();
            RunPhase(Phase.Update);
            ResumeFrameWaits();
            RunPhase(Phase.LateUpdate);
            ResumeList(s_EndOfFrameWaits, WaitKind.EndOfFrame);
            // Destroys queued during the frame are carried out here, after LateUpdate and after
            // the WaitForEndOfFrame coroutines have resumed; Unity finishes such destroys before
            // rendering, and WaitForEndOfFrame resumes only after rendering, so here an object
            // destroyed in the frame is still present for end-of-frame coroutines.
            ProcessDestroys();
            if (s_QuitRequested && !s_QuitHandled) {
                HandleQuit();
            }
        }

        private static void RunStarts() {
            int passes = 0;
            while (s_StartQueue.Count > 0 && passes++ < 100) {
                Behaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                Array.Sort(batch, s_ByOrder);
                foreach (Behaviour behaviour in batch) {
                    behaviour.m_StartQueued = false;
                    if (behaviour.m_Destroyed || behaviour.m_Started || !behaviour.isActiveAndEnabled) {
                        continue;
                    }
                    behaviour.m_Started = true;
                    CallStart(behaviour);
                }
            }
        }

        private static void RunPhase(Phase phase) {
            if (s_Behaviours.Count == 0) {
                return;
            }
            Behaviour[] snapshot = s_Behaviours.ToArray();
            foreach (Behaviour behaviour in snapshot) {
                if (!behaviour.m_Started || behaviour.m_Destroyed || !behaviour.isActiveAndEnabled) {
                    continue;
                }
                MethodInfo method;
                switch (phase) {
                    case Phase.FixedUpdate:
                        method = behaviour.m_Messages.FixedUpdate;
                        break;
                    case Phase.Update:
                        method = behaviour.m_Messages.Update;
                        break;
                    default:
                        method = behaviour.m_Messages.LateUpdate;
                        break;
                }
                if (method != null) {
                    CallMessage(behaviour, method, null);
                }
            }
        }

        internal static bool QuitRequested {
            get { return s_QuitRequested; }
        }

        internal static void RequestQuit() {
            s_QuitRequested = true;
        }

        // At the end of the frame in which Application.Quit was called: wantsToQuit may cancel,
        // then OnApplicationQuit to the active behaviours and Application.quitting.
        internal static void HandleQuit() {
            s_QuitHandled = true;
            if (!Application.AskWantsToQuit()) {
                s_QuitRequested = false;
                s_QuitHandled = false;
                return;
            }
            foreach (GameObject go in CoreScenes.AllGameObjects(false)) {
                foreach (Component component in go.m_Components.ToArray()) {
                    Behaviour behaviour = component as Behaviour;
                    if (behaviour != null && !behaviour.m_Destroyed && behaviour.m_Messages != null && behaviour.m_Messages.OnApplicationQuit != null) {
                        CallMessage(behaviour, behaviour.m_Messages.OnApplicationQuit, null);
                    }
                }
            }
            Application.RaiseQuitting();
        }

        internal static bool QuitHandled {
            get { return s_QuitHandled; }
        }

        // ------------------------------------------------------------------ start-up and reset

        private static void RunRuntimeInitializers() {
            List<KeyValuePair<int, MethodInfo>> found = new List<KeyValuePair<int, MethodInfo>>();
            foreach (Assembly assembly in ScriptAssemblies()) {
                foreach (Type type in TypesOf(assembly)) {
                    if (type.ContainsGenericParameters) {
                        continue;
                    }
                    MethodInfo[] methods;
                    try {
                        methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                    } catch (Exception) {
                        continue;
                    }
                    foreach (MethodInfo method in methods) {
                        RuntimeInitializeOnLoadMethodAttribute attribute = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(method, typeof(RuntimeInitializeOnLoadMethodAttribute), false);
                        if (attribute == null) {
                            continue;
                        }
                        if (method.GetParameters().Length != 0 || method.IsGenericMethodDefinition) {
                            Debug.LogWarning("[RuntimeInitializeOnLoadMethod] " + type.FullName + "." + method.Name + " must be static and take no parameters.");
                            continue;
                        }
                        found.Add(new KeyValuePair<int, MethodInfo>(Rank(attribute.loadType), method));
                    }
                }
            }
            found.Sort((a, b) => {
                int rank = a.Key.CompareTo(b.Key);
                if (rank != 0) {
                    return rank;
                }
                int assembly = string.CompareOrdinal(a.Value.DeclaringType.Assembly.GetName().Name, b.Value.DeclaringType.Assembly.GetName().Name);
                if (assembly != 0) {
                    return assembly;
                }
                int type = string.CompareOrdinal(a.Value.DeclaringType.FullName, b.Value.DeclaringType.FullName);
                return type != 0 ? type : string.CompareOrdinal(a.Value.Name, b.Value.Name);
            });
            foreach (KeyValuePair<int, MethodInfo> entry in found) {
                CallMessage(null, entry.Value, null);
            }
        }

        private static int Rank(RuntimeInitializeLoadType loadType) {
            switch (loadType) {
                case RuntimeInitializeLoadType.SubsystemRegistration:
                    return 0;
                case RuntimeInitializeLoadType.AfterAssembliesLoaded:
                    return 1;
                case RuntimeInitializeLoadType.BeforeSplashScreen:
                    return 2;
                case RuntimeInitializeLoadType.BeforeSceneLoad:
                    return 3;
                default:
                    return 4;
            }
        }

        // The assemblies written against the engine: those loaded that reference it, and the ones
        // they reference that do too (loaded here if they were not yet).
        internal static List<Assembly> ScriptAssemblies() {
            Assembly engine = typeof(Object).Assembly;
            string engineName = engine.GetName().Name;
            List<Assembly> result = new List<Assembly>();
            HashSet<string> seen = new HashSet<string>();
            Queue<Assembly> pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            while (pending.Count > 0) {
                Assembly assembly = pending.Dequeue();
                if (assembly.IsDynamic || !seen.Add(assembly.FullName)) {
                    continue;
                }
                AssemblyName[] references;
                try {
                    references = assembly.GetReferencedAssemblies();
                } catch (Exception) {
                    continue;
                }
                bool usesEngine = assembly == engine;
                foreach (AssemblyName reference in references) {
                    if (reference.Name == engineName) {
                        usesEngine = true;
                    }
                }
                if (!usesEngine) {
                    continue;
                }
                result.Add(assembly);
                foreach (AssemblyName reference in references) {
                    if (IsFrameworkName(reference.Name)) {
                        continue;
                    }
                    try {
                        pending.Enqueue(Assembly.Load(reference));
                    } catch (Exception) {
                    }
                }
            }
            return result;
        }

        private static bool IsFrameworkName(string name) {
            return name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal) || name == "mscorlib" || name == "netstandard";
        }

        internal static IEnumerable<Type> TypesOf(Assembly assembly) {
            try {
                return assembly.GetTypes();
            } catch (ReflectionTypeLoadException e) {
                return e.Types.Where(t => t != null);
            } catch (Exception) {
                return new Type[0];
            }
        }

        internal static void Reset() {
            // Everything in the scenes is destroyed with its messages, as when the player quits.
            for (int pass = 0; pass < 10; pass++) {
                List<GameObject> roots = CoreScenes.AllRoots();
                List<ScriptableObject> scriptables = CoreScenes.AllScriptableObjects();
                if (roots.Count == 0 && scriptables.Count == 0) {
                    break;
                }
                foreach (GameObject root in roots) {
                    DestroyNow(root);
                }
                foreach (ScriptableObject scriptable in scriptables) {
                    DestroyNow(scriptable);
                }
            }
            foreach (Object pending in s_DestroyQueue) {
                pending.m_DestroyPending = false;
            }
            s_DestroyQueue.Clear();
            s_TimedDestroys.Clear();
            s_Behaviours.Clear();
            s_BehavioursHaveDead = false;
            s_StartQueue.Clear();
            s_FrameWaits.Clear();
            s_FixedWaits.Clear();
            s_EndOfFrameWaits.Clear();
            s_Operations.Clear();
            s_RuntimeInitializersRun = false;
            s_QuitRequested = false;
            s_QuitHandled = false;
            Time.Reset();
            PlayerPrefs.DeleteAll();
            CoreScenes.Reset();
            Resources.ClearCache();
            Application.ResetSettings();
        }
    }
}
