/*
 * A tuning asset, creatable from the editor asset menu, holding the steering, drag, downforce,
 * speed and collision values for ice-track vehicles.
 */
using UnityEngine;

namespace SportGamesCollection.GameLogic.IceTrackCommon
{
    [CreateAssetMenu(menuName = "Game/Luge/Luge Config")]
    public class IceTrackVehicleConfig : ScriptableObject
    {
        /// <summary>
        /// IceTrackVehicle divides Steering by this value, so it must be non-zero.
        /// </summary>
        public float MaxSteeringAngle;
        public float SteeringHelperTorque;
        public float AirResistance;
        public float StartBoostQTETime = 2.0f;
        public float LightCollision = 5f;
        public float HeavyCollision = 15f;
        public float MinimumSpeed = 3.6f;
        public float DownforceFactor = 1f;
        public float SteerSpeedPunishmentFactor = 2f;
    }

}
