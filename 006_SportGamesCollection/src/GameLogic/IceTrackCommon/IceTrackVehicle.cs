/*
 * Drives a WheelCollider vehicle on an ice track using tuning values from Config. Awake places the
 * rigidbody's centre of mass at COM and disables sleeping. OnEnable sets the wheel substepping.
 * Each FixedUpdate applies a yaw helper torque and a roll torque, plus downforce and a backward
 * drag that grows with steering and speed, and copies Steering onto every steering axle.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Rewired;
using UnityEngine;

namespace SportGamesCollection.GameLogic.IceTrackCommon
{
    public class IceTrackVehicle : MonoBehaviour
    {
        [Serializable]
        public class AxleInfo
        {
            public WheelCollider leftWheel;
            public WheelCollider rightWheel;
            public bool motor;
            public bool steering;
        }

        public Rigidbody VehicleRigidbody;
        public List<AxleInfo> AxleInfos;
        public IceTrackVehicleConfig Config;
        public Transform COM;
        
        public float Steering = 0f;

        [UsedImplicitly]
        void Awake()
        {
            VehicleRigidbody = GetComponent<Rigidbody>();
            VehicleRigidbody.centerOfMass = COM.localPosition;
            // A sleep threshold of 0 stops the body from sleeping, so the forces keep applying at
            // low speed.
            VehicleRigidbody.sleepThreshold = 0;
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            foreach (AxleInfo axleInfo in AxleInfos)
            {
                // Wheels simulate 12 substeps below 5 m/s and 15 above it.
                axleInfo.leftWheel.ConfigureVehicleSubsteps(5f, 12, 15);
                axleInfo.rightWheel.ConfigureVehicleSubsteps(5f, 12, 15);
            }
        }

        [UsedImplicitly]
        public void FixedUpdate()
        {
            // Only the forward component of velocity counts, taken as an absolute value, so
            // reversing gives a positive speed too.
            float speed = Mathf.Abs(Vector3.Dot(transform.forward, VehicleRigidbody.velocity));
            // The helper yaw torque scales with the steering fraction. For example, with Steering
            // 10, MaxSteeringAngle 20 and SteeringHelperTorque 100, the torque is 50.
            // MaxSteeringAngle must not be zero.
            VehicleRigidbody.AddRelativeTorque(0f, Config.SteeringHelperTorque * (Steering / Config.MaxSteeringAngle), 0f, ForceMode.Force);

            VehicleRigidbody.AddRelativeTorque(0f, 0f, -speed * Config.AirResistance, ForceMode.Force);
            VehicleRigidbody.AddRelativeForce(Vector3.down * speed * Config.DownforceFactor, ForceMode.Force);
            // The backward force grows with both the steering fraction and the speed. For example,
            // at half steering, 20 m/s and factor 2, it is 20.
            VehicleRigidbody.AddRelativeForce(0f, 0f, -Mathf.Abs(Steering / Config.MaxSteeringAngle) * speed * Config.SteerSpeedPunishmentFactor, ForceMode.Force);

            foreach (AxleInfo axleInfo in AxleInfos)
            {
                if (axleInfo.steering)
                {
                    // Steering is applied directly as the wheel angle in degrees.
                    axleInfo.leftWheel.steerAngle = Steering;
                    axleInfo.rightWheel.steerAngle = Steering;
                }
            }
        }
    }
}
