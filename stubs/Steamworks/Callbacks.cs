// Stand-in for Steamworks.NET's callbacks (Callback<T> and the callback structs the project
// listens to): the Steam client cannot be had here. What the stand-in's calls answer later
// (RequestCurrentStats, StoreStats) is queued and handed to the Callback<T> objects registered for
// that type when SteamAPI.RunCallbacks is called, as the Steam client does.
using System;
using System.Collections.Generic;

namespace Steamworks {
    public struct GameOverlayActivated_t {
        public byte m_bActive;
    }

    public struct UserStatsReceived_t {
        public ulong m_nGameID;
        public EResult m_eResult;
        public CSteamID m_steamIDUser;
    }

    public struct UserStatsStored_t {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public struct UserAchievementStored_t {
        public ulong m_nGameID;
        public string m_rgchAchievementName;
    }

    internal interface ICallbackListener {
        void Dispatch(object param);
    }

    public sealed class Callback<T> : ICallbackListener where T : struct {
        public delegate void DispatchDelegate(T param);

        private readonly DispatchDelegate m_Func;

        public static Callback<T> Create(DispatchDelegate func) {
            return new Callback<T>(func);
        }

        public Callback(DispatchDelegate func, bool bGameServer = false) {
            if (func == null) {
                throw new Exception("Callback function must not be null.");
            }
            m_Func = func;
            CallbackQueue.Register(typeof(T), this);
        }

        public void Unregister() {
            CallbackQueue.Unregister(typeof(T), this);
        }

        void ICallbackListener.Dispatch(object param) {
            m_Func((T)param);
        }
    }

    // The posted callbacks waiting for RunCallbacks, and who listens to each type.
    internal static class CallbackQueue {
        private static readonly object s_Lock = new object();
        private static readonly Dictionary<Type, List<ICallbackListener>> s_Listeners = new Dictionary<Type, List<ICallbackListener>>();
        private static readonly Queue<KeyValuePair<object, Action>> s_Pending = new Queue<KeyValuePair<object, Action>>();

        internal static void Register(Type type, ICallbackListener callback) {
            lock (s_Lock) {
                List<ICallbackListener> listeners;
                if (!s_Listeners.TryGetValue(type, out listeners)) {
                    listeners = new List<ICallbackListener>();
                    s_Listeners[type] = listeners;
                }
                if (!listeners.Contains(callback)) {
                    listeners.Add(callback);
                }
            }
        }

        internal static void Unregister(Type type, ICallbackListener callback) {
            lock (s_Lock) {
                List<ICallbackListener> listeners;
                if (s_Listeners.TryGetValue(type, out listeners)) {
                    listeners.Remove(callback);
                }
            }
        }

        // onDelivered, if given, runs when the callback is handed out, before its listeners.
        internal static void Post<T>(T param, Action onDelivered = null) where T : struct {
            lock (s_Lock) {
                s_Pending.Enqueue(new KeyValuePair<object, Action>(param, onDelivered));
            }
        }

        // Hands each waiting callback to the listeners registered for its type at that moment;
        // what a listener posts meanwhile waits for the next call.
        internal static void Run() {
            KeyValuePair<object, Action>[] batch;
            lock (s_Lock) {
                batch = s_Pending.ToArray();
                s_Pending.Clear();
            }
            foreach (KeyValuePair<object, Action> posted in batch) {
                object param = posted.Key;
                if (posted.Value != null) {
                    posted.Value();
                }
                ICallbackListener[] listeners;
                lock (s_Lock) {
                    List<ICallbackListener> list;
                    listeners = s_Listeners.TryGetValue(param.GetType(), out list) ? list.ToArray() : new ICallbackListener[0];
                }
                foreach (ICallbackListener listener in listeners) {
                    listener.Dispatch(param);
                }
            }
        }

        internal static void Reset() {
            lock (s_Lock) {
                s_Listeners.Clear();
                s_Pending.Clear();
            }
        }
    }
}
