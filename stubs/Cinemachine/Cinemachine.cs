// Stand-in for Cinemachine's CinemachineVirtualCamera, CinemachineBrain and CinemachineTargetGroup
// (the Cinemachine package cannot be had here): a virtual camera keeps what it follows and looks at,
// a brain keeps when it would update the camera, a target group keeps its targets. Nothing moves a
// camera here.
using System;
using UnityEngine;

namespace Cinemachine {
    public class CinemachineVirtualCamera : MonoBehaviour {
        [SerializeField]
        private Transform m_Follow;
        [SerializeField]
        private Transform m_LookAt;

        public Transform Follow {
            get { return m_Follow; }
            set { m_Follow = value; }
        }

        public Transform LookAt {
            get { return m_LookAt; }
            set { m_LookAt = value; }
        }
    }

    [DisallowMultipleComponent]
    public class CinemachineBrain : MonoBehaviour {
        public enum UpdateMethod {
            FixedUpdate,
            LateUpdate,
            SmartUpdate
        }

        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
    }

    public class CinemachineTargetGroup : MonoBehaviour {
        [Serializable]
        public struct Target {
            public Transform target;
        }

        public Target[] m_Targets = new Target[0];
    }
}
