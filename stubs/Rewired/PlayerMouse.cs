// Stand-in for Rewired.Components.PlayerMouse (the Rewired input library cannot be had here): a
// player-driven mouse pointer the UI input module can be given. There is no pointer here, so it
// holds nothing.

namespace Rewired.Components {
    public class PlayerMouse : UnityEngine.MonoBehaviour {
    }
}
