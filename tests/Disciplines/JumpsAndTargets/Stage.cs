using System;
using System.Collections.Generic;
using System.Linq;
using SportGamesCollection;
using SportGamesCollection.Character;
using SportGamesCollection.Discipline;
using SportGamesCollection.GameLogic;
using UnityEngine;

namespace Tests.Disciplines.JumpsAndTargets
{
    /// <summary>
    /// What these disciplines' tests hold around them beyond DisciplineStage: the single event's
    /// players, the persistent scenes with a crowd, and the discipline scenes' screen objects.
    /// </summary>
    internal static class Stage
    {
        /// <summary>
        /// The single event's players as the session manager makes them: P1 human on Rewired
        /// player 0, three computers of the given strengths; all share one character.
        /// </summary>
        public static BaseGameLogicMode.PlayerDescription[] Players(DisciplineDescription discipline, params float[] computerStrengths)
        {
            var character = DisciplineStage.Character(discipline, DisciplineStage.AthletePrefab("AthletePrefab"));
            var players = new List<BaseGameLogicMode.PlayerDescription>
            {
                new BaseGameLogicMode.PlayerDescription { Character = character, Name = "P1", Flag = 0, Icon = 0 }
            };
            foreach (float s in computerStrengths)
                players.Add(new BaseGameLogicMode.PlayerDescription
                    { Character = character, IsComputer = true, ComputerStrength = s, Name = "COM" + players.Count, Flag = players.Count, Icon = players.Count });
            return players.ToArray();
        }

        /// <summary>
        /// Four Rewired players with the UI actions and actionNames, and the persistent objects
        /// with the crowd and the achievement unlocker (DisciplineStage.Persistent).
        /// </summary>
        public static void Persistent(DisciplineDescription discipline, BaseGameLogicMode.PlayerDescription[] players, params string[] actionNames)
        {
            DisciplineStage.Actions(4, new[] { "UIPause", "UIHorizontal", "UIVertical" }.Concat(actionNames).ToArray());
            DisciplineStage.Persistent<SGAchievementUnlocker>(discipline, players, true);
        }

        public static T Description<T>(string scene) where T : SingleSceneDisciplineDescription
        {
            var d = ScriptableObject.CreateInstance<T>();
            d.SceneAsset = DisciplineStage.SceneRef(scene);
            return d;
        }

        /// <summary>A screen object on an object of its own, its references filled before setup runs.</summary>
        public static T Add<T>(string name, Action<T> setup = null) where T : Component
        {
            return DisciplineStage.Screen(new GameObject(name), 3, null, setup);
        }

        /// <summary>n plain screen objects (each with an Animator) carrying a T, for the arrays a scene fills.</summary>
        public static T[] Many<T>(int n, string name) where T : Component
        {
            var items = new T[n];
            for (int i = 0; i < n; i++)
            {
                var go = DisciplineStage.Canvas(name + i);
                items[i] = typeof(T) == typeof(Animator) ? (T)(Component)go.GetComponent<Animator>() : go.AddComponent<T>();
            }
            return items;
        }
    }
}
