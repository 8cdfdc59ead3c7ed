/*
 * A cheat-menu pane for choosing a loaded scene and walking down its GameObject hierarchy to
 * toggle an object's active state. The current position is a list of child indices leading down
 * from the scene roots. OnGUI draws one button per scene, and RecursiveObjectHierarchy follows the
 * list, drawing a breadcrumb button for each level. At the end of the list it draws the children
 * of the last selected object together with that object's Active toggle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VALTERO.CheatMenu;

namespace SportGamesCollection.CheatMenu
{
    public class SceneViewCheatMenuPane : ICheatMenuPane
    {
        private Scene activeScene;

        /// <summary>
        /// Child index per level: [2, 0] is the first child of the third root object. The list is
        /// cleared when another scene is picked.
        /// </summary>
        private List<int> selectedGoPath = new List<int>();

        public string Name => "Hierarchy";
        public bool IsApplicable => true;

        public void OnClose()
        {
        }

        public void OnGUI()
        {
            GUILayout.Label("Scenes");
            GUILayout.BeginVertical("Box");
            for (int j = 0; j < SceneManager.sceneCount; j++)
            {
                var s = SceneManager.GetSceneAt(j);
                var b = GUILayout.Toggle(s == activeScene, s.name, "Button");
                if (b)
                {
                    if (activeScene != s)
                    {
                        selectedGoPath.Clear();
                    }

                    activeScene = s;
                }
            }

            GUILayout.EndVertical();
            if (activeScene.IsValid() && activeScene.isLoaded)
            {
                GUILayout.BeginHorizontal("Box");
                if (GUILayout.Button("> ", GUILayout.ExpandWidth(false)))
                {
                    selectedGoPath.Clear();
                }

                RecursiveObjectHierarchy(0, null, activeScene.GetRootGameObjects());
                GUILayout.EndHorizontal();
            }
        }

        private void RecursiveObjectHierarchy(int level, GameObject self, GameObject[] siblings)
        {
            if (level < selectedGoPath.Count)
            {
                // An index past the sibling count, as after objects were destroyed, cuts the path
                // back to this level, and nothing more is drawn this frame.
                if (selectedGoPath[level] >= siblings.Length)
                {
                    selectedGoPath.RemoveRange(level, selectedGoPath.Count - level);
                    return;
                }

                var selected = siblings[selectedGoPath[level]];
                if (GUILayout.Button(selected.name, GUILayout.ExpandWidth(false)))
                {
                    // Clicking a breadcrumb drops the deeper levels, so this object's children are
                    // listed.
                    selectedGoPath.RemoveRange(level + 1, selectedGoPath.Count - (level + 1));
                }

                GameObject[] subSiblings = new GameObject[selected.transform.childCount];
                for (int i = 0; i < subSiblings.Length; i++)
                {
                    subSiblings[i] = selected.transform.GetChild(i).gameObject;
                }

                RecursiveObjectHierarchy(level + 1, selected, subSiblings);
            }
            else if (level == selectedGoPath.Count)
            {
                // Closes the breadcrumb row opened in OnGUI so the sibling list stacks below it,
                // then reopens a row so OnGUI's EndHorizontal stays paired.
                GUILayout.EndHorizontal();
                GUILayout.BeginVertical("Box");
                GUILayout.Label("Siblings");
                for (int i = 0; i < siblings.Length; i++)
                {
                    if (GUILayout.Button(siblings[i].name))
                    {
                        selectedGoPath.Add(i);
                    }
                }

                if (self != null)
                {
                    GUILayout.Label("Properties");
                    self.SetActive(GUILayout.Toggle(self.activeSelf, "Active"));
                }

                GUILayout.EndVertical();
                GUILayout.BeginHorizontal();
            }
        }

        public void OnOpen()
        {
        }
    }
}
