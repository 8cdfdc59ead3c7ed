/*
 * Queues text messages and draws them one at a time in a small box at the top-left of the screen,
 * using immediate-mode GUI. A coroutine started on enable shows the head of the queue for five
 * real seconds and then removes it. OnGUI draws whatever text is current at that moment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VALTERO.Achievements.DebugBackend
{
    public class DebugAchievementUnlockNotificator : MonoBehaviour
    {
        private string activeNotificationText;
        private Queue<Notification> notifications = new Queue<Notification>();

        public void Display(string what)
        {
            notifications.Enqueue(new Notification() { What = what });
        }

        private void OnEnable()
        {
            activeNotificationText = null;
            StartCoroutine(DisplayRoutine());
        }

        IEnumerator DisplayRoutine()
        {
            while (true)
            {
                if (notifications.Count > 0)
                {
                    // Peek rather than Dequeue keeps the shown item at the head, so messages added
                    // meanwhile wait behind it.
                    var not = notifications.Peek();
                    activeNotificationText = not.What;
                    // The wait is realtime, so the five seconds still pass when the time scale is
                    // zero.
                    yield return new WaitForSecondsRealtime(5f);
                    activeNotificationText = null;
                    notifications.Dequeue();
                }
                yield return null;
            }
        }

        public void OnGUI()
        {
            if (!string.IsNullOrEmpty(activeNotificationText))
            {
                GUILayout.BeginArea(new Rect(10, 10, 200, 50));
                {
                    GUILayout.BeginVertical("Box");
                    {
                        GUILayout.Label(activeNotificationText);
                    }
                    GUILayout.EndVertical();
                }
                GUILayout.EndArea();
            }
        }

        private struct Notification {
            public string What;
        }

    }
}
