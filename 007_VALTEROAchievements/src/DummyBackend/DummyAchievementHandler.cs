/*
 * No-op backend: Initialize returns null at once, and Unlock ignores every achievement passed to
 * it.
 */
using UnityEngine;

namespace VALTERO.Achievements.DummyBackend
{
    public class DummyAchievementHandler : IAchievements
    {
        public YieldInstruction Initialize()
        {
            return null;
        }

        public void Unlock(Achievement achievement)
        {
        }
    }
}
