/*
 * Global slot that holds the active achievement backend, plus the contract that every backend
 * implements.
 */
using UnityEngine;

namespace VALTERO.Achievements
{
    public static class Achievements
    {
        public static IAchievements Instance;
    }

    public interface IAchievements
    {
        YieldInstruction Initialize();

        void Unlock(Achievement achievement);
    }
}
