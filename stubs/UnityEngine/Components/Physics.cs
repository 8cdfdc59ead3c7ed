// Stand-in for UnityEngine's physics module: Rigidbody, Collider and its kinds (Box, Sphere,
// Capsule, Mesh, Wheel), PhysicMaterial, Collision, ContactPoint, RaycastHit and Physics (the
// Unity engine cannot be had here). The physics step only moves each body by its velocity and
// turns it by its angular velocity; there is no gravity, drag, contact, trigger or collision.
// Bodies keep their settings and velocity (impulses and velocity changes act on it at once;
// continuous forces are not kept), MovePosition/MoveRotation place the transform, colliders
// report their world bounds, and the world queries of Physics find nothing. A collider's own
// Raycast is plain geometry against its shape and does answer.
using System;
using System.Collections.Generic;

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

    public enum RigidbodyInterpolation {
        None = 0,
        Interpolate = 1,
        Extrapolate = 2
    }

    public enum CollisionDetectionMode {
        Discrete = 0,
        Continuous = 1,
        ContinuousDynamic = 2,
        ContinuousSpeculative = 3
    }

    public enum QueryTriggerInteraction {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    public enum PhysicMaterialCombine {
        Average = 0,
        Minimum = 2,
        Multiply = 1,
        Maximum = 3
    }

    public class PhysicMaterial : Object {
        public PhysicMaterial() {
        }

        public PhysicMaterial(string name) {
            this.name = name;
        }

        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicMaterialCombine frictionCombine { get; set; } = PhysicMaterialCombine.Average;
        public PhysicMaterialCombine bounceCombine { get; set; } = PhysicMaterialCombine.Average;

        internal PhysicMaterial CloneForInstance() {
            PhysicMaterial copy = new PhysicMaterial(name + " (Instance)");
            copy.dynamicFriction = dynamicFriction;
            copy.staticFriction = staticFriction;
            copy.bounciness = bounciness;
            copy.frictionCombine = frictionCombine;
            copy.bounceCombine = bounceCombine;
            return copy;
        }
    }

    public class Rigidbody : Component {
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private float m_Mass = 1f;
        private float m_Drag;
        private float m_AngularDrag = 0.05f;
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
        public float angularDrag { get { return m_AngularDrag; } set { m_AngularDrag = Math.Max(0f, value); } }
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float sleepThreshold { get; set; } = 0.005f;
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxDepenetrationVelocity { get; set; } = 1e10f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;

        public bool freezeRotation {
            get { return (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation; }
            set {
                constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
            }
        }

        /// <summary>Local centre of mass: as set, else the origin (no collider shapes are weighed here).</summary>
        public Vector3 centerOfMass {
            get { return m_HasCenterOfMass ? m_CenterOfMass : Vector3.zero; }
            set { m_CenterOfMass = value; m_HasCenterOfMass = true; }
        }

        public void ResetCenterOfMass() {
            m_HasCenterOfMass = false;
        }

        public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

        public Vector3 inertiaTensor {
            get { return m_InertiaTensor; }
            set { m_InertiaTensor = value; }
        }

        public Quaternion inertiaTensorRotation {
            get { return m_InertiaTensorRotation; }
            set { m_InertiaTensorRotation = value; }
        }

        public void ResetInertiaTensor() {
            m_InertiaTensor = Vector3.one;
            m_InertiaTensorRotation = Quaternion.identity;
        }

        public Vector3 position {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void MovePosition(Vector3 position) {
            transform.position = position;
        }

        public void MoveRotation(Quaternion rot) {
            transform.rotation = rot;
        }

        public void Sleep() {
            m_Sleeping = true;
            m_Velocity = Vector3.zero;
            m_AngularVelocity = Vector3.zero;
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
        public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z), ForceMode.Force); }
        public void AddForce(float x, float y, float z, ForceMode mode) { AddForce(new Vector3(x, y, z), mode); }

        public void AddRelativeForce(Vector3 force, ForceMode mode) { AddForce(transform.TransformDirection(force), mode); }
        public void AddRelativeForce(Vector3 force) { AddRelativeForce(force, ForceMode.Force); }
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

        public void AddTorque(Vector3 torque) { AddTorque(torque, ForceMode.Force); }
        public void AddTorque(float x, float y, float z) { AddTorque(new Vector3(x, y, z), ForceMode.Force); }
        public void AddTorque(float x, float y, float z, ForceMode mode) { AddTorque(new Vector3(x, y, z), mode); }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode) { AddTorque(transform.TransformDirection(torque), mode); }
        public void AddRelativeTorque(Vector3 torque) { AddRelativeTorque(torque, ForceMode.Force); }
        public void AddRelativeTorque(float x, float y, float z) { AddRelativeTorque(new Vector3(x, y, z), ForceMode.Force); }
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode) { AddRelativeTorque(new Vector3(x, y, z), mode); }
    }

    public struct RaycastHit {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal Vector3 m_Barycentric;
        internal float m_Distance;
        internal int m_TriangleIndex;
        internal Collider m_Collider;
        internal Vector2 m_TextureCoord;

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public Vector3 barycentricCoordinate { get { return m_Barycentric; } set { m_Barycentric = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public int triangleIndex { get { return m_TriangleIndex; } }
        public Vector2 textureCoord { get { return m_TextureCoord; } }
        public Vector2 textureCoord2 { get { return m_TextureCoord; } }
        public Vector2 lightmapCoord { get { return Vector2.zero; } }
        public Collider collider { get { return m_Collider; } }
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
        private PhysicMaterial m_OwnMaterial;

        public bool enabled {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        public PhysicMaterial sharedMaterial {
            get { return m_SharedMaterial; }
            set { m_SharedMaterial = value; }
        }

        /// <summary>The collider's own material: on first use the shared one is cloned (or a default made).</summary>
        public PhysicMaterial material {
            get {
                if (m_SharedMaterial == null) {
                    m_SharedMaterial = new PhysicMaterial("Default (Instance)");
                    m_OwnMaterial = m_SharedMaterial;
                } else if (!ReferenceEquals(m_SharedMaterial, m_OwnMaterial)) {
                    m_OwnMaterial = m_SharedMaterial.CloneForInstance();
                    m_SharedMaterial = m_OwnMaterial;
                }
                return m_SharedMaterial;
            }
            set {
                m_SharedMaterial = value;
                m_OwnMaterial = value;
            }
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

        /// <summary>The point of the shape's box nearest to a position (inside points are returned as they are).</summary>
        public Vector3 ClosestPointOnBounds(Vector3 position) {
            Bounds b = bounds;
            Vector3 min = b.min;
            Vector3 max = b.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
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
            float sign = 0f;
            for (int i = 0; i < 3; i++) {
                if (Math.Abs(d[i]) < 1e-12f) {
                    if (o[i] < min[i] || o[i] > max[i]) {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i];
                float t2 = (max[i] - o[i]) / d[i];
                float s = -1f;
                if (t1 > t2) {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                    s = 1f;
                }
                if (t1 > tNear) {
                    tNear = t1;
                    axis = i;
                    sign = s;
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
            Vector3 localNormal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            hit.m_Point = worldPoint;
            hit.m_Distance = distance;
            hit.m_Normal = toLocal.transpose.MultiplyVector(localNormal).normalized;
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

    public class SphereCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private float WorldRadius {
            get {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        /// <summary>A sphere stays a sphere under scale: the largest axis scale sizes it.</summary>
        public override Bounds bounds {
            get {
                if (!enabled || !gameObject.activeInHierarchy) {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                float r = WorldRadius;
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
            }
        }

        internal override Bounds LocalShapeBounds { get { return new Bounds(center, Vector3.one * radius * 2f); } }

        internal override bool RaycastShape(Ray ray, float maxDistance, ref RaycastHit hit) {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction);
            float cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) {
                return false;
            }
            float disc = b * b - cc;
            if (disc < 0f) {
                return false;
            }
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) {
                return false;
            }
            hit.m_Point = ray.origin + ray.direction * t;
            hit.m_Distance = t;
            hit.m_Normal = (hit.m_Point - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>0, 1, 2 for the X, Y, Z axis.</summary>
        public int direction { get; set; } = 1;

        internal override Bounds LocalShapeBounds {
            get {
                float across = radius * 2f;
                float along = Math.Max(height, across);
                int axis = Mathf.Clamp(direction, 0, 2);
                return new Bounds(center, new Vector3(axis == 0 ? along : across, axis == 1 ? along : across, axis == 2 ? along : across));
            }
        }
    }

    public enum MeshColliderCookingOptions {
        None = 0,
        CookForFasterSimulation = 2,
        EnableMeshCleaning = 4,
        WeldColocatedVertices = 8,
        UseFastMidphase = 16
    }

    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.CookForFasterSimulation | MeshColliderCookingOptions.EnableMeshCleaning | MeshColliderCookingOptions.WeldColocatedVertices | MeshColliderCookingOptions.UseFastMidphase;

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
            Vector2[] uvs = mesh.uv;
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
                hit.m_Distance = t;
                hit.m_Point = ray.origin + ray.direction * t;
                hit.m_Normal = faceNormal.normalized;
                hit.m_TriangleIndex = tri;
                hit.m_Barycentric = new Vector3(1f - u - v, u, v);
                if (uvs.Length == localVertices.Length) {
                    Vector2 uvA = uvs[triangles[tri * 3]];
                    Vector2 uvB = uvs[triangles[tri * 3 + 1]];
                    Vector2 uvC = uvs[triangles[tri * 3 + 2]];
                    hit.m_TextureCoord = uvA * (1f - u - v) + uvB * u + uvC * v;
                } else {
                    hit.m_TextureCoord = Vector2.zero;
                }
            }
            return found;
        }
    }

    public struct JointSpring {
        public float spring;
        public float damper;
        public float targetPosition;
    }

    public struct WheelFrictionCurve {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    public struct WheelHit {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 forwardDir { get; set; }
        public Vector3 sidewaysDir { get; set; }
        public float force { get; set; }
        public float forwardSlip { get; set; }
        public float sidewaysSlip { get; set; }
    }

    /// <summary>Keeps its settings; the wheel never touches ground since no contacts are simulated.</summary>
    public class WheelCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public JointSpring suspensionSpring { get; set; } = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        public float forceAppPointDistance { get; set; }
        public float mass { get; set; } = 20f;
        public float wheelDampingRate { get; set; } = 0.25f;
        public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        public bool isGrounded { get { return false; } }
        public float rpm { get { return 0f; } }
        public float sprungMass { get { return 0f; } }

        internal float SubstepSpeedThreshold { get; private set; }
        internal int SubstepsBelowThreshold { get; private set; }
        internal int SubstepsAboveThreshold { get; private set; }

        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) {
            SubstepSpeedThreshold = speedThreshold;
            SubstepsBelowThreshold = stepsBelowThreshold;
            SubstepsAboveThreshold = stepsAboveThreshold;
        }

        public bool GetGroundHit(out WheelHit hit) {
            hit = new WheelHit();
            return false;
        }

        /// <summary>With no ground under it the wheel hangs at full suspension travel, turned by the steer angle.</summary>
        public void GetWorldPose(out Vector3 pos, out Quaternion quat) {
            pos = transform.TransformPoint(center) - transform.up * suspensionDistance;
            quat = transform.rotation * Quaternion.Euler(0f, steerAngle, 0f);
        }

        internal override Bounds LocalShapeBounds { get { return new Bounds(center, new Vector3(0f, radius * 2f, radius * 2f)); } }
    }

    public struct ContactPoint {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private Collider m_ThisCollider;
        private Collider m_OtherCollider;
        private float m_Separation;

        /// <summary>Host-facing: the host, standing in for the physics engine, describes a contact.</summary>
        public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider, float separation) {
            m_Point = point;
            m_Normal = normal;
            m_ThisCollider = thisCollider;
            m_OtherCollider = otherCollider;
            m_Separation = separation;
        }

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider thisCollider { get { return m_ThisCollider; } }
        public Collider otherCollider { get { return m_OtherCollider; } }
        public float separation { get { return m_Separation; } }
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
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : (collider != null ? collider.transform : null); } }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public ContactPoint[] contacts { get { return (ContactPoint[])m_Contacts.Clone(); } }
        public int contactCount { get { return m_Contacts.Length; } }

        public ContactPoint GetContact(int index) {
            return m_Contacts[index];
        }

        public int GetContacts(ContactPoint[] contacts) {
            int count = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, count);
            return count;
        }

        public int GetContacts(List<ContactPoint> contacts) {
            contacts.Clear();
            contacts.AddRange(m_Contacts);
            return m_Contacts.Length;
        }
    }

    /// <summary>World queries and the physics step: no colliders are simulated here, so the queries find nothing.</summary>
    public static class Physics {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static readonly HashSet<int> s_IgnoredLayerPairs = new HashSet<int>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static float bounceThreshold { get; set; } = 2f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static int defaultSolverIterations { get; set; } = 6;
        public static int defaultSolverVelocityIterations { get; set; } = 1;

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

        public static void SyncTransforms() {
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) {
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore) {
        }

        private static int LayerPair(int a, int b) {
            return Math.Min(a, b) * 32 + Math.Max(a, b);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2) {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) {
            if (ignore) {
                s_IgnoredLayerPairs.Add(LayerPair(layer1, layer2));
            } else {
                s_IgnoredLayerPairs.Remove(LayerPair(layer1, layer2));
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) {
            return s_IgnoredLayerPairs.Contains(LayerPair(layer1, layer2));
        }

        private static bool Miss(out RaycastHit hitInfo) {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return false; }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Miss(out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Miss(out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return Miss(out hitInfo); }
        public static bool Raycast(Ray ray) { return false; }
        public static bool Raycast(Ray ray, float maxDistance) { return false; }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { return false; }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return false; }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Miss(out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Miss(out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return Miss(out hitInfo); }

        public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return new RaycastHit[0]; }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return new RaycastHit[0]; }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) { return Miss(out hitInfo); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Miss(out hitInfo); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return Miss(out hitInfo); }
        public static bool SphereCast(Ray ray, float radius) { return false; }
        public static bool SphereCast(Ray ray, float radius, float maxDistance) { return false; }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) { return Miss(out hitInfo); }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) { return Miss(out hitInfo); }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction) { return false; }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance) { return false; }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo) { return Miss(out hitInfo); }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Miss(out hitInfo); }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Miss(out hitInfo); }
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return Miss(out hitInfo); }

        public static bool CheckSphere(Vector3 position, float radius) { return false; }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) { return false; }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return false; }
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return new Collider[0]; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return new Collider[0]; }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction) { return new Collider[0]; }
    }
}
