// Stand-in for the Steamworks.NET value types the project uses (AppId_t, CSteamID, CGameID, EResult,
// ENotificationPosition, the warning hook delegate): the Steam client cannot be had here. Plain
// values with the fields the callers use; ToString gives the number, as Steamworks.NET does.
using System.Text;

namespace Steamworks {
    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public enum EResult {
        k_EResultOK = 1,
        k_EResultFail = 2
    }

    public enum ENotificationPosition {
        k_EPositionTopLeft = 0,
        k_EPositionTopRight = 1,
        k_EPositionBottomLeft = 2,
        k_EPositionBottomRight = 3
    }

    public struct AppId_t {
        public uint m_AppId;

        public AppId_t(uint value) {
            m_AppId = value;
        }

        public override string ToString() {
            return m_AppId.ToString();
        }
    }

    public struct CSteamID {
        public ulong m_SteamID;

        public CSteamID(ulong value) {
            m_SteamID = value;
        }

        public override string ToString() {
            return m_SteamID.ToString();
        }
    }

    // A game's id: for a Steam app, the app id in the low 24 bits (type "app", no mod).
    public struct CGameID {
        public ulong m_GameID;

        public CGameID(AppId_t nAppID) {
            m_GameID = nAppID.m_AppId & 0xFFFFFFUL;
        }

        public override string ToString() {
            return m_GameID.ToString();
        }
    }
}
