/*
 * Draws the extended version name in a screen corner with immediate-mode GUI. Start reads the name
 * once, and OnGUI redraws it on every GUI event at the top-left or bottom-left corner. Label draws
 * black copies shifted one pixel in all eight directions, then white text on top, giving an
 * outline that stays readable over light or dark backgrounds.
 */
using UnityEngine;

namespace VALTERO.Versioning
{
    public class GameVersionOverlay : MonoBehaviour
    {
        public enum Side
        {
            TopLeft,
            BottomLeft
        }

        public bool DoNotDestroy = false;
        public Side DisplaySide = Side.TopLeft;

        string versionName;

        void Start()
        {
            // Keeps the overlay alive across scene loads when the flag is set.
            if (DoNotDestroy)
                DontDestroyOnLoad(this.gameObject);

            // Read once, so a later AdditionalSuffix change isn't shown by an overlay that has
            // already started.
            versionName = GameVersion.VersionNameExtended;
        }

        void OnGUI()
        {
            // Lower GUI.depth values draw on top, so a depth near int.MinValue keeps the label
            // above other OnGUI content.
            GUI.depth = int.MinValue + 100;
            switch (DisplaySide)
            {
                case Side.BottomLeft:
                    // The row starts 25 pixels above the bottom edge, matching the 25-pixel label
                    // height.
                    Label(new Rect(5, Screen.height - 25, Screen.width, 25), versionName);
                    break;
                default:
                    Label(new Rect(5, 5, Screen.width, 25), versionName);
                    break;
            }
        }

        static void Label(Rect r, string s)
        {
            GUI.color = Color.black;
            GUI.Label(new Rect(r.xMin - 1, r.yMin - 1, r.width, r.height), s);
            GUI.Label(new Rect(r.xMin + 0, r.yMin - 1, r.width, r.height), s);
            GUI.Label(new Rect(r.xMin + 1, r.yMin - 1, r.width, r.height), s);

            GUI.Label(new Rect(r.xMin - 1, r.yMin + 0, r.width, r.height), s);
            GUI.Label(new Rect(r.xMin + 1, r.yMin + 0, r.width, r.height), s);

            GUI.Label(new Rect(r.xMin - 1, r.yMin + 1, r.width, r.height), s);
            GUI.Label(new Rect(r.xMin + 0, r.yMin + 1, r.width, r.height), s);
            GUI.Label(new Rect(r.xMin + 1, r.yMin + 1, r.width, r.height), s);

            GUI.color = Color.white;
            GUI.Label(new Rect(r.xMin + 0, r.yMin + 0, r.width, r.height), s);
        }
    }
}
