/*
 * Draws the cheat menu with Unity's immediate-mode GUI as a boxed area, with one tab button per
 * applicable pane above the active pane's contents. SetupLayout copies the pane list and opens the
 * first applicable pane. DoLayout, called on each OnGUI, switches tabs by closing the old pane
 * before opening the new one. TeardownLayout empties the copy and closes the active pane.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VALTERO.CheatMenu.UnityLegacyGUI
{
    public class CheatMenuLayout : ICheatMenuLayout
    {
        private List<ICheatMenuPane> panes;
        private ICheatMenuPane activePane;

        private int NumberOfPanesAvailable
        {
            get { return panes.Where(IsPaneApplicable).Count(); }
        }

        /// <summary>
        /// A pane whose IsApplicable throws counts as not applicable, so it is hidden instead of
        /// breaking the frame.
        /// </summary>
        private static bool IsPaneApplicable(ICheatMenuPane pane)
        {
            try
            {
                return pane.IsApplicable;
            }
            catch
            {
                return false;
            }
        }

        public void DoLayout()
        {
            if (NumberOfPanesAvailable == 0)
                return;

            float margin = 50.0f;
            // A 50 pixel inset on every side: on a 1920x1080 screen the area is 1820x980, starting
            // at (50, 50).
            var menuRect = new Rect(margin, margin, Screen.width - margin*2, Screen.height - margin*2);

            GUILayout.BeginArea(menuRect, new GUIStyle("Box"));

            GUILayout.BeginHorizontal();
            foreach (var pane in panes)
            {
                if (!IsPaneApplicable(pane))
                {
                    // Force pane to close if we're on it.
                    if (pane == activePane)
                    {
                        pane.OnClose();
                        activePane = null;
                    }
                    continue;
                }

                // Clicking the tab of the pane that is already active closes it and opens it
                // again.
                if (GUILayout.Button(pane.Name))
                {
                    if (activePane != null)
                    {
                        activePane.OnClose();
                        activePane = null;
                    }

                    activePane = pane;
                    activePane.OnOpen();
                }
            }
            GUILayout.EndHorizontal();

            if (activePane != null)
            {
                activePane.OnGUI();
            }
            else
            {
                GUILayout.Label("Please choose a pane");
            }

            GUILayout.EndArea();
        }

        public void SetupLayout(IEnumerable<ICheatMenuPane> panes)
        {
            // A copy, so the Clear in TeardownLayout empties only this list and not the caller's
            // pane list.
            this.panes = new List<ICheatMenuPane>(panes);

            // Choose the first applicable pane or null.
            activePane = panes.Where(IsPaneApplicable).FirstOrDefault();
            if (activePane != null)
                activePane.OnOpen();
        }

        public void TeardownLayout()
        {
            panes.Clear();
            if (activePane != null)
            {
                activePane.OnClose();
                activePane = null;
            }
        }
    }
}
