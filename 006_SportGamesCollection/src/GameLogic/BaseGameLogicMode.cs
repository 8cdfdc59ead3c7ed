/*
 * Base class for the per-scene game logic of a discipline. It registers itself as the static
 * Instance in Awake, accepts one to four player descriptions, builds a PlayerState for each, runs
 * the subclass's initialization, and starts play on BeginGame. The expected order is
 * BeginInitialization while the time scale is zero, then waiting for OnInitializationFinished,
 * then BeginGame; once running, FixedUpdate counts SessionTick. Finishing and unloading are
 * forwarded to PersistentApplicationManager with the scene this object lives in. The SignalAndWait
 * helpers let subclasses raise an event that carries a callback and suspend until a listener calls
 * it.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using SportGamesCollection.Character;
using UnityEngine;
using UnityEngine.Events;
using VALTERO.Tools.Serialization;

namespace SportGamesCollection.GameLogic
{
    public abstract class BaseGameLogicMode : MonoBehaviour
    {
        #region Inner classes

        public class GameLogicEvent : UnityEvent<BaseGameLogicMode>
        {
        }

        /// <summary>
        /// Setup for one participant. Save and Load use the same named fields, and Character is
        /// stored as an id looked up through PersistentApplicationManager rather than as an object.
        /// </summary>
        public class PlayerDescription
        {
            public CharacterTypeB Character;
            public bool IsComputer;
            public float ComputerStrength;
            public int ControllingReWiredPlayerId;
            public bool InvertYAxis;
            public string Name;
            public int Flag;
            public int Icon;
            public PlayerDescription()
            {
            }

            public void Save(DataWriter dw)
            {
                dw.Open("PlayerDescription");

                dw.Write("CharacterId", PersistentApplicationManager.Instance.GetCharacterId(Character));
                dw.Write("IsComputer", IsComputer);
                dw.Write("ComputerStrength", ComputerStrength);
                dw.Write("ControllingReWiredPlayerId", ControllingReWiredPlayerId);
                dw.Write("InvertYAxis", InvertYAxis);
                dw.Write("Name", Name);
                dw.Write("Flag", Flag);
                dw.Write("Icon", Icon);

                dw.Close();
            }

            /// <summary>
            /// Expects data written by Save; the stored character id is mapped back through the
            /// same manager, so ids must stay stable between save and load.
            /// </summary>
            public void Load(DataReader storedStateReader)
            {
                storedStateReader.Open("PlayerDescription");

                int characterId = storedStateReader.ReadInt("CharacterId");
                Character = PersistentApplicationManager.Instance.GetCharacter(characterId);

                IsComputer = storedStateReader.ReadBool("IsComputer");
                ComputerStrength = storedStateReader.ReadFloat("ComputerStrength");
                ControllingReWiredPlayerId = storedStateReader.ReadInt("ControllingReWiredPlayerId");
                InvertYAxis = storedStateReader.ReadBool("InvertYAxis");
                Name = storedStateReader.ReadString("Name");
                Flag = storedStateReader.ReadInt("Flag");
                Icon = storedStateReader.ReadInt("Icon");

                storedStateReader.Close();
            }
        }

        [Serializable]
        public class PlayerEvent : UnityEvent<int>
        {
        }

        [Serializable]
        public class PlayerEventWithCallback : UnityEvent<Action, int>
        {
        }

        [Serializable]
        public class GenericEvent : UnityEvent
        {
        }

        [Serializable]
        public class GenericEventWithCallback : UnityEvent<Action>
        {
        }

        /// <summary>
        /// Runtime record per session; Index is the player's position in the array given to
        /// BeginInitialization, and subclasses can return extended states from CreateState.
        /// </summary>
        public class PlayerState
        {
            public int Index;
            public PlayerDescription Description;
        }

        #endregion

        /// <summary>
        /// Static, so listeners can subscribe before any game logic exists; it fires with whatever
        /// value was assigned to Instance, including null.
        /// </summary>
        public static readonly GameLogicEvent OnGameLogicInstanceChanged = new GameLogicEvent();

        protected BaseGameLogicMode()
        {
        }

        public GenericEvent OnDisciplineFinished = new GenericEvent();

        public UnityEvent OnInitializationFinished = new UnityEvent();

        /// <summary>
        /// Assigning the current object again raises no event; only a real change invokes
        /// OnGameLogicInstanceChanged.
        /// </summary>
        public static BaseGameLogicMode Instance
        {
            get { return instance; }
            set
            {
                if (!ReferenceEquals(instance, value))
                {
                    instance = value;
                    OnGameLogicInstanceChanged.Invoke(instance);
                }
            }
        }

        /// <summary>
        /// Both this and FinishDiscipline wrap only this object's own scene in a one-element array
        /// for the manager.
        /// </summary>
        public YieldInstruction UnloadDiscipline()
        {
            return PersistentApplicationManager.Instance.UnloadDiscipline(new[] { gameObject.scene });
        }

        public void FinishDiscipline(DisciplineResult result)
        {
            PersistentApplicationManager.Instance.FinishDiscipline(new[] { gameObject.scene }, result);
        }

        private static BaseGameLogicMode instance;
        /// <summary>
        /// Null until SetupObjectsForAllPlayers runs; PlayerStates returns this same array, not a
        /// copy.
        /// </summary>
        private PlayerState[] statesForPlayers;
        public PlayerState[] PlayerStates => statesForPlayers;

        /// <summary>
        /// Counts physics steps since BeginGame; at a fixed step of 0.02 s, 50 ticks make one
        /// second of game time.
        /// </summary>
        public int SessionTick { get; private set; }

        public bool IsRunning { get; private set; }

        public bool IsInitialized { get; private set; }

        public virtual string CourseGameplayObjectsLabelName => @"CourseObject";

        protected abstract IEnumerator InitializationImplementation();

        protected abstract void BeginGameImpl();

        protected virtual PlayerState CreateState(int index, PlayerDescription playerDescription)
        {
            return new PlayerState
            {
                Index = index,
                Description = playerDescription
            };
        }

        /// <summary>
        /// Yields one frame after each state, so four players take four frames; the array length
        /// always equals the player count.
        /// </summary>
        protected IEnumerator SetupObjectsForAllPlayers(PlayerDescription[] players)
        {
            statesForPlayers = new PlayerState[players.Length];

            for (int playerIndex = 0; playerIndex < players.Length; ++playerIndex)
            {
                statesForPlayers[playerIndex] = CreateState(playerIndex, players[playerIndex]);
                yield return null;
            }
        }

        /// <summary>
        /// Accepts 1 to 4 players; an empty array or five players throws
        /// ArgumentOutOfRangeException before any coroutine starts.
        /// </summary>
        public void BeginInitialization(PlayerDescription[] players)
        {
            if (players == null)
                throw new ArgumentNullException(nameof(players));
            if (players.Length <= 0 || players.Length > 4)
                throw new ArgumentOutOfRangeException(nameof(players), players.Length,
                                                      "This number of players is not supported");

            StartCoroutine(InitializationCoroutine(players));
        }

        /// <summary>
        /// Order: check that time is frozen, skip a frame, build player states, run the subclass's
        /// InitializationImplementation, skip another frame, then raise OnInitializationFinished.
        /// </summary>
        protected virtual IEnumerator InitializationCoroutine(PlayerDescription[] players)
        {
            // Callers must set the time scale to 0 first, as SingleSceneDisciplineDescription
            // does; otherwise this throws inside the coroutine, OnInitializationFinished never
            // fires, and a caller waiting on it stays blocked.
            if (Time.timeScale > 0)
                throw new Exception("Can not progress because timeScale is not zero during game setup!");

            yield return null;

            yield return StartCoroutine(SetupObjectsForAllPlayers(players));

            yield return StartCoroutine(InitializationImplementation());

            yield return null;

            // The event fires before IsInitialized becomes true, so a listener reading
            // IsInitialized during the callback still sees false.
            OnInitializationFinished?.Invoke();

            IsInitialized = true;

            // Keeps the coroutine alive until time resumes, so it ends on the first frame with a
            // nonzero time scale.
            do
            {
                yield return null;
            } while (Time.timeScale == 0.0f);
        }

        /// <summary>
        /// IsRunning is set before BeginGameImpl runs, so a second call, even one made from inside
        /// BeginGameImpl, throws.
        /// </summary>
        public void BeginGame()
        {
            if (IsRunning)
                throw new InvalidOperationException("Game has already started, you can't begin it twice!");

            IsRunning = true;

            BeginGameImpl();
        }

        /// <summary>
        /// Overrides must call base.Awake so the object registers as Instance; the most recently
        /// awakened logic object replaces any earlier one.
        /// </summary>
        [UsedImplicitly]
        protected virtual void Awake()
        {
            Instance = this;

            IsRunning = false;
        }

        [UsedImplicitly]
        protected virtual void Start()
        {
        }

        [UsedImplicitly]
        protected virtual void Update()
        {
        }

        /// <summary>
        /// Overrides must call base.FixedUpdate, or SessionTick stops advancing.
        /// </summary>
        [UsedImplicitly]
        protected virtual void FixedUpdate()
        {
            if (IsRunning)
                ++SessionTick;
        }


        /// <summary>
        /// Invokes the event with a confirm callback and yields each frame until a listener calls
        /// it. If no listener ever calls it, the coroutine never ends; if a listener calls it
        /// during Invoke, the coroutine ends without yielding.
        /// </summary>
        protected static IEnumerator SignalAndWait(GenericEventWithCallback completor)
        {
            bool confirmed = false;
            Action confirm = () => { confirmed = true; };
            completor.Invoke(confirm);
            while (!confirmed)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Same pattern, passing one or two extra arguments after the callback.
        /// </summary>
        protected static IEnumerator SignalAndWait<T0>(UnityEvent<Action, T0> completor, T0 param0)
        {
            bool confirmed = false;
            Action confirm = () => { confirmed = true; };
            completor.Invoke(confirm, param0);
            while (!confirmed)
            {
                yield return null;
            }
        }

        protected static IEnumerator SignalAndWait<T0, T1>(UnityEvent<Action, T0, T1> completor, T0 param0, T1 param1)
        {
            bool confirmed = false;
            Action confirm = () => { confirmed = true; };
            completor.Invoke(confirm, param0, param1);
            while (!confirmed)
            {
                yield return null;
            }
        }
    }
}
