// Stand-in for Rewired's HardwareJoystickMap (the Rewired input library cannot be had here): the
// asset that describes one model of joystick, known by its GUID (compared with a connected
// Joystick's hardwareTypeGuid). It keeps the GUID as text, as an asset would.
using System;
using UnityEngine;

namespace Rewired.Data.Mapping {
    public class HardwareJoystickMap : ScriptableObject {
        [SerializeField]
        private string guid = string.Empty;

        public Guid Guid {
            get {
                Guid value;
                return System.Guid.TryParse(guid, out value) ? value : System.Guid.Empty;
            }
            set { guid = value.ToString(); }
        }
    }
}
