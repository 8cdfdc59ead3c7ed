/*
 * Debug backend that stores unlocked achievement Ids in PlayerPrefs as JSON, under a key the
 * caller supplies, and announces each new unlock on screen. Initialize creates a persistent
 * notifier object and loads the stored list. It must run before Unlock or Reset, because both read
 * that list. Unlock ignores Ids that are already recorded; otherwise it queues a message, appends
 * the Id and writes the whole list back.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace VALTERO.Achievements.DebugBackend
{
    public class AchievementHandler : IAchievements
    {
        private DebugAchievementUnlockNotificator notificator;

        private readonly string achievementPrefStoreKey;
        private UnlockedAchievements unlockedAchievements;

        public AchievementHandler(string achievementPrefStoreKey)
        {
            this.achievementPrefStoreKey = achievementPrefStoreKey;
        }

        public YieldInstruction Initialize()
        {
            var notifGameObject = new GameObject("DebugAchievementNotificationDisplay");
            notificator = notifGameObject.AddComponent<DebugAchievementUnlockNotificator>();
            // Keeps the notifier alive across scene loads so that queued messages keep showing.
            Object.DontDestroyOnLoad(notifGameObject);

            unlockedAchievements =
                JsonUtility.FromJson<UnlockedAchievements>(PlayerPrefs.GetString(achievementPrefStoreKey, "{}"));
            return null;
        }

        public void Unlock(Achievement achievement)
        {
            // A repeat unlock of the same Id stops here, so there is no second message and no
            // second write.
            if (unlockedAchievements.AchievementNames.Contains(achievement.Id))
                return;

            if (notificator != null)
            {
                notificator.Display($"Achievement unlocked: {achievement.DescriptiveName} (#{achievement.Id})");
            }

            unlockedAchievements.AchievementNames.Add(achievement.Id);
            Persist();
        }

        private void Persist()
        {
            var data = JsonUtility.ToJson(unlockedAchievements);
            PlayerPrefs.SetString(achievementPrefStoreKey, data);
        }

        public void Reset()
        {
            unlockedAchievements.AchievementNames.Clear();
            Persist();
        }

        [UsedImplicitly]
        private class UnlockedAchievements
        {
            public List<string> AchievementNames = new List<string>();
        }
    }
}
