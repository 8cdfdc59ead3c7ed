using System;
using SportGamesCollection;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace Tests.Disciplines.Ice
{
    /// <summary>
    /// The ice disciplines' part of the set-up beyond DisciplineStage: their persistent scene,
    /// descriptions with a base and a track scene, screen objects, and the track's triggers.
    /// </summary>
    internal static class IceScene
    {
        /// <summary>Rewired players (two unless asked) with the UI actions, and the persistent objects (DisciplineStage.Persistent) without a crowd.</summary>
        public static void Persistent(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players, int rewiredPlayers = 2)
        {
            DisciplineStage.Actions(rewiredPlayers, "UISubmit", "UICancel", "UIHorizontal", "UIVertical", "UIPause");
            DisciplineStage.Persistent<WGAchievementUnlocker>(discipline, players, false);
        }

        public static DisciplineDescription Description(string typeName, string scene, string track)
        {
            Type type = typeof(DisciplineDescription).Assembly.GetType("SportGamesCollection.Discipline." + typeName);
            var d = (DifficultyDependentMultiSceneDisciplineDescription)ScriptableObject.CreateInstance(type);
            d.SceneAsset = DisciplineStage.SceneRef(scene);
            d.PerDifficultyTrackScenes = new[] { DisciplineStage.SceneRef(track) };
            return d;
        }

        public static void Run(int frames, Action eachFrame = null)
        {
            DisciplineStage.StepUntil(() => false, frames, frame => eachFrame?.Invoke());
        }

        /// <summary>A button press as a player makes it: held for one frame, then let go.</summary>
        public static void Press(int actionId)
        {
            DisciplineStage.Hold(actionId, true);
            EngineHost.Step(0.05f);
            DisciplineStage.Hold(actionId, false);
            EngineHost.Step(0.05f);
        }

        public static Animator Anim(GameObject canvas)
        {
            return canvas.GetComponentInChildren<Animator>(true);
        }

        public static T Trigger<T>(string name, Transform parent) where T : Collider
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.AddComponent<T>().isTrigger = true;
            go.AddComponent<SportGamesCollection.GameLogic.Bobsled.TriggerHelper>();
            return go.GetComponent<T>();
        }

        /// <summary>A collider's trigger entry, as the physics engine reports it to the trigger's object.</summary>
        public static void Enter(Component trigger, Collider other)
        {
            trigger.SendMessage("OnTriggerEnter", other);
        }

        /// <summary>A screen object on go: setup runs first, then its other references are filled (DisciplineStage.Screen).</summary>
        public static T Add<T>(GameObject go, Action<T> setup = null) where T : Component
        {
            return DisciplineStage.Screen(go, 2, setup, null);
        }
    }
}
