// Stand-in for UnityEngine's physics module: Rigidbody, Collider and its kinds (Box, Mesh,
// Wheel), PhysicMaterial, Collision, ContactPoint, RaycastHit and Physics (the
// Unity engine cannot be had here). The physics step only moves each body by its velocity and
// turns it by its angular velocity; there is no gravity, drag, contact, trigger or collision.
// Bodies keep their settings and velocity (impulses and velocity changes act on it at once;
// continuous forces are not kept), MovePosition/MoveRotation place the transform, colliders
// report their world bounds, and the world queries of Physics find nothing. A collider's own
// Raycast is plain geometry against its shape and does answer.
using System;

namespace UnityEngine {
    public enum ForceMode {
        Force = 0,
        Acceleration = 5,
        Impulse = 1,
        VelocityChange = 2
    }

    [Flags]
    public enum RigidbodyConstraints {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezePosition = 14,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public class PhysicMaterial : Object {
        public PhysicMaterial() {
        }
    }

    public class Rigidbody : Component {
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private float m_Mass = 1f;
        private float m_Drag;
        private bool m_Sleeping;
        private Vector3 m_CenterOfMass;
        private bool m_HasCenterOfMass;
        private Vector3 m_InertiaTensor = Vector3.one;
        private Quaternion m_InertiaTensorRotation = Quaternion.identity;

        public Vector3 velocity {
            get { return m_Velocity; }
            set { m_Velocity = value; m_Sleeping = false; }
        }

        public Vector3 angularVelocity {
            get { return m_AngularVelocity; }
            set { m_AngularVelocity = ClampAngular(value); m_Sleeping = false; }
        }

        /// <summary>Kept above zero, as the engine keeps it.</summary>
        public float mass {
            get { return m_Mass; }
            set { m_Mass = Mathf.Clamp(value, 1e-7f, 1e9f); }
        }

        public float drag { get { return m_Drag; } set { m_Drag = Math.Max(0f, value); } }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public float sleepThreshold { get; set; } = 0.005f;
        public float maxAngularVelocity { get; set; } = 7f;

        /// <summary>Local centre of mass: as set, else the origin (no collider shapes are weighed here).</summary>
        public Vector3 centerOfMass {
            get { return m_HasCenterOfMass ? m_CenterOfMass : Vector3.zero; }
            set { m_CenterOfMass = value; m_HasCenterOfMass = true; }
        }

        public void MovePosition(Vector3 position) {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot) {
            transform.rotation = rot;
        }

        public void WakeUp() {
            m_Sleeping = false;
        }

        public bool IsSleeping() {
            return m_Sleeping;
        }

        // The physics step for this body: carried by its velocity and turned by its angular
        // velocity over the step, frozen axes excepted.
        internal void Advance(float step) {
            Vector3 move = WithoutFrozenAxes(m_Velocity, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ) * step;
            Vector3 turn = WithoutFrozenAxes(m_AngularVelocity, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ) * step;
            if (move != Vector3.zero) {
                transform.position += move;
            }
            if (turn != Vector3.zero) {
                transform.rotation = Quaternion.AngleAxis(turn.magnitude * Mathf.Rad2Deg, turn) * transform.rotation;
            }
        }

        private Vector3 ClampAngular(Vector3 w) {
            float max = maxAngularVelocity;
            return w.sqrMagnitude > max * max ? w.normalized * max : w;
        }

        private Vector3 WithoutFrozenAxes(Vector3 v, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z) {
            RigidbodyConstraints c = constraints;
            return new Vector3((c & x) != 0 ? 0f : v.x, (c & y) != 0 ? 0f : v.y, (c & z) != 0 ? 0f : v.z);
        }

        /// <summary>
        /// An impulse or velocity change alters the velocity at once (frozen axes excepted); a
        /// continuous force or acceleration would act over the next physics step, which here only
        /// moves bodies by their velocity, so nothing of it is kept. Kinematic bodies are not
        /// moved by forces.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode) {
            if (isKinematic) {
                return;
            }
            Vector3 change;
            switch (mode) {
                case ForceMode.Impulse: change = force / m_Mass; break;
                case ForceMode.VelocityChange: change = force; break;
                default: return;
            }
            m_Velocity += WithoutFrozenAxes(change, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
            m_Sleeping = false;
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }
        public void AddRelativeForce(float x, float y, float z) { AddRelativeForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddRelativeForce(float x, float y, float z, ForceMode mode) { AddRelativeForce(new Vector3(x, y, z), mode); }

        /// <summary>As AddForce, for rotation: an angular impulse is divided by the inertia tensor about its principal axes.</summary>
        public void AddTorque(Vector3 torque, ForceMode mode) {
            if (isKinematic) {
                return;
            }
            Vector3 change;
            switch (mode) {
                case ForceMode.Impulse: {
                    Quaternion principal = transform.rotation * m_InertiaTensorRotation;
                    Vector3 local = Quaternion.Inverse(principal) * torque;
                    Vector3 scaled = new Vector3(
                        m_InertiaTensor.x == 0f ? 0f : local.x / m_InertiaTensor.x,
                        m_InertiaTensor.y == 0f ? 0f : local.y / m_InertiaTensor.y,
                        m_InertiaTensor.z == 0f ? 0f : local.z / m_InertiaTensor.z);
                    change = principal * scaled;
                    break;
                }
                case ForceMode.VelocityChange: change = torque; break;
                default: return;
            }
            m_AngularVelocity = ClampAngular(m_AngularVelocity + WithoutFrozenAxes(change, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ));
            m_Sleeping = false;
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode) { AddRelativeTorque(new Vector3(x, y, z), mode); }
    }

    public struct RaycastHit {
        internal Vector3 m_Point;
        internal Vector3 m_Barycentric;
        internal int m_TriangleIndex;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 barycentricCoordinate { get { return m_Barycentric; } set { m_Barycentric = value; } }
        public int triangleIndex { get { return m_TriangleIndex; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform {
            get {
                Rigidbody body = rigidbody;
                if (body != null) {
                    return body.transform;
                }
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public class Collider : Component {
        private bool m_Enabled = true;
        private PhysicMaterial m_SharedMaterial;

        public bool enabled {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        public PhysicMaterial sharedMaterial {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }

        /// <summary>The shape's box in the collider's local space.</summary>
        internal virtual Bounds LocalShapeBounds { get { return new Bounds(Vector3.zero, Vector3.zero); } }

        private bool IsInWorld {
            get { return m_Enabled && gameObject.activeInHierarchy; }
        }

        /// <summary>World-space box around the shape; empty at the origin while disabled or inactive.</summary>
        public virtual Bounds bounds {
            get {
                if (!IsInWorld) {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return BoundsUtility.Transform(transform.localToWorldMatrix, LocalShapeBounds);
            }
        }

        /// <summary>Ray against this collider's own shape only (no other collider, no simulation).</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = new RaycastHit();
            if (!IsInWorld) {
                return false;
            }
            Vector3 direction = ray.direction.normalized;
            if (direction.sqrMagnitude == 0f) {
                return false;
            }
            if (!RaycastShape(new Ray(ray.origin, direction), maxDistance, ref hitInfo)) {
                return false;
            }
            hitInfo.m_Collider = this;
            return true;
        }

        internal virtual bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) {
            return false;
        }

        /// <summary>Slab test of a ray against a box given in local space; hit reported in world space.</summary>
        internal bool RaycastLocalBox(Ray ray, float maxDistance, Vector3 center, Vector3 size, ref RaycastHit hit) {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3 localOrigin = toLocal.MultiplyPoint3x4(ray.origin);
            Vector3 localDirection = toLocal.MultiplyVector(ray.direction);
            float[] o = { localOrigin.x, localOrigin.y, localOrigin.z };
            float[] d = { localDirection.x, localDirection.y, localDirection.z };
            float[] min = { center.x - size.x * 0.5f, center.y - size.y * 0.5f, center.z - size.z * 0.5f };
            float[] max = { center.x + size.x * 0.5f, center.y + size.y * 0.5f, center.z + size.z * 0.5f };
            float tNear = float.NegativeInfinity;
            float tFar = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-12f) {
                    if (o[i] < min[i] || o[i] > max[i]) {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i];
                float t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                if (t1 > tNear) {
                    tNear = t1;
                    axis = i;
                }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar) {
                    return false;
                }
            }
            // A ray starting inside the shape does not hit it.
            if (axis < 0 || tNear < 0f) {
                return false;
            }
            Vector3 localPoint = localOrigin + localDirection * tNear;
            Vector3 worldPoint = toWorld.MultiplyPoint3x4(localPoint);
            float distance = (worldPoint - ray.origin).magnitude;
            if (distance > maxDistance) {
                return false;
            }
            hit.m_Point = worldPoint;
            return true;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalShapeBounds { get { return new Bounds(center, size); } }

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) {
            return RaycastLocalBox(ray, maxDistance, center, size, ref hit);
        }
    }

    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalShapeBounds {
            get { return sharedMesh == null ? new Bounds(Vector3.zero, Vector3.zero) : sharedMesh.bounds; }
        }

        /// <summary>
        /// Nearest front-facing triangle (back faces too if Physics.queriesHitBackfaces) of the
        /// mesh; triangleIndex counts the triangles of all submeshes in order, as mesh.triangles.
        /// </summary>
        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) {
            Mesh mesh = sharedMesh;
            if (mesh == null) {
                return false;
            }
            Vector3[] localVertices = mesh.vertices;
            int[] triangles = mesh.triangles;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3[] vertices = new Vector3[localVertices.Length];
            for (int i = 0; i < vertices.Length; i++) {
                vertices[i] = toWorld.MultiplyPoint3x4(localVertices[i]);
            }
            bool found = false;
            float best = maxDistance;
            for (int tri = 0; tri * 3 + 2 < triangles.Length; tri++) {
                Vector3 a = vertices[triangles[tri * 3]];
                Vector3 b = vertices[triangles[tri * 3 + 1]];
                Vector3 c = vertices[triangles[tri * 3 + 2]];
                Vector3 e1 = b - a;
                Vector3 e2 = c - a;
                Vector3 faceNormal = Vector3.Cross(e1, e2);
                if (!Physics.queriesHitBackfaces && Vector3.Dot(faceNormal, ray.direction) >= 0f) {
                    continue;
                }
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) {
                    continue;
                }
                float inv = 1f / det;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) {
                    continue;
                }
                Vector3 q = Vector3.Cross(s, e1);
                float v = Vector3.Dot(ray.direction, q) * inv;
                if (v < 0f || u + v > 1f) {
                    continue;
                }
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t > best) {
                    continue;
                }
                best = t;
                found = true;
                hit.m_Point = ray.origin + ray.direction * t;
                hit.m_TriangleIndex = tri;
                hit.m_Barycentric = new Vector3(1f - u - v, u, v);
            }
            return found;
        }
    }

    /// <summary>Keeps its settings; the wheel never touches ground since no contacts are simulated.</summary>
    public class WheelCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }

        internal float SubstepSpeedThreshold { get; private set; }
        internal int SubstepsBelowThreshold { get; private set; }
        internal int SubstepsAboveThreshold { get; private set; }

        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) {
            SubstepSpeedThreshold = speedThreshold;
            SubstepsBelowThreshold = stepsBelowThreshold;
            SubstepsAboveThreshold = stepsAboveThreshold;
        }

        internal override Bounds LocalShapeBounds { get { return new Bounds(center, new Vector3(0f, radius * 2f, radius * 2f)); } }
    }

    public struct ContactPoint {
        public Vector3 point { get; }
        public Collider thisCollider { get; }
    }

    public class Collision {
        private readonly ContactPoint[] m_Contacts;

        public Collision() {
            m_Contacts = new ContactPoint[0];
        }

        /// <summary>
        /// Host-facing: the host, standing in for the physics engine, describes a collision to pass
        /// to OnCollisionEnter/Stay/Exit.
        /// </summary>
        public Collision(Collider collider, Vector3 relativeVelocity, Vector3 impulse, ContactPoint[] contacts) {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            this.impulse = impulse;
            m_Contacts = contacts == null ? new ContactPoint[0] : (ContactPoint[])contacts.Clone();
        }

        public Vector3 relativeVelocity { get; private set; }
        public Vector3 impulse { get; private set; }
        public Collider collider { get; private set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public ContactPoint[] contacts { get { return (ContactPoint[])m_Contacts.Clone(); } }
        public int contactCount { get { return m_Contacts.Length; } }

        public ContactPoint GetContact(int index) {
            return m_Contacts[index];
        }
    }

    /// <summary>World queries and the physics step: no colliders are simulated here, so the queries find nothing.</summary>
    public static class Physics {
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;

        /// <summary>
        /// One physics step: every active, awake, non-kinematic body moves by its velocity and
        /// turns by its angular velocity. No gravity, drag, contacts, triggers or collisions.
        /// </summary>
        public static void Simulate(float step) {
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>()) {
                if (!body.isKinematic && !body.IsSleeping()) {
                    body.Advance(step);
                }
            }
        }

        private static bool Miss(out RaycastHit hitInfo) {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return false; }
    }
}
