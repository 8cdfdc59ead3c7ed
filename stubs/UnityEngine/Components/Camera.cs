// Stand-in for UnityEngine's Camera, Screen, Resolution and FullScreenMode (the Unity engine cannot
// be had here): cameras keep their settings and do the real perspective projection maths (from the
// transform, field of view, clip planes and viewport rect, at the Screen's size or the target
// texture's); the screen is 1920x1080 and takes a new resolution a frame after it is asked for.
// Nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum FullScreenMode {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public struct Resolution {
        private int m_Width;
        private int m_Height;
        private int m_RefreshRate;

        public int width { get { return m_Width; } set { m_Width = value; } }
        public int height { get { return m_Height; } set { m_Height = value; } }
        public int refreshRate { get { return m_RefreshRate; } set { m_RefreshRate = value; } }

        public override string ToString() {
            return m_Width + " x " + m_Height + " @ " + m_RefreshRate + "Hz";
        }
    }

    public static class Screen {
        private const int DisplayWidth = 1920;
        private const int DisplayHeight = 1080;
        private const int DisplayRefreshRate = 60;

        private static readonly object s_Lock = new object();
        private static int s_Width = DisplayWidth;
        private static int s_Height = DisplayHeight;
        // A requested change waits for the next frame, as the engine applies it at the frame's end.
        private static bool s_Pending;
        private static int s_PendingWidth;
        private static int s_PendingHeight;
        private static int s_PendingFrame;

        private static void ApplyPending() {
            if (s_Pending && Time.frameCount > s_PendingFrame) {
                s_Width = s_PendingWidth;
                s_Height = s_PendingHeight;
                s_Pending = false;
            }
        }

        public static int width {
            get { lock (s_Lock) { ApplyPending(); return s_Width; } }
        }

        public static int height {
            get { lock (s_Lock) { ApplyPending(); return s_Height; } }
        }

        /// <summary>The display's own mode, whatever the window's size.</summary>
        public static Resolution currentResolution {
            get {
                Resolution r = new Resolution();
                r.width = DisplayWidth;
                r.height = DisplayHeight;
                r.refreshRate = DisplayRefreshRate;
                return r;
            }
        }

        /// <summary>The display's modes, smallest first.</summary>
        public static Resolution[] resolutions {
            get {
                int[,] sizes = { { 640, 480 }, { 800, 600 }, { 1024, 768 }, { 1280, 720 }, { 1280, 800 }, { 1280, 1024 }, { 1366, 768 }, { 1440, 900 }, { 1600, 900 }, { 1680, 1050 }, { 1920, 1080 } };
                Resolution[] result = new Resolution[sizes.GetLength(0)];
                for (int i = 0; i < result.Length; i++) {
                    result[i].width = sizes[i, 0];
                    result[i].height = sizes[i, 1];
                    result[i].refreshRate = DisplayRefreshRate;
                }
                return result;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen) {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode) {
            SetResolution(width, height, fullscreenMode, 0);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate) {
            if (width <= 0 || height <= 0) {
                return;
            }
            lock (s_Lock) {
                ApplyPending();
                s_Pending = true;
                s_PendingWidth = width;
                s_PendingHeight = height;
                s_PendingFrame = Time.frameCount;
            }
        }
    }

    public class Camera : Behaviour {
        private float m_FieldOfView = 60f;
        private float m_NearClipPlane = 0.3f;
        private float m_FarClipPlane = 1000f;
        private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        private float m_Aspect;
        private bool m_HasAspect;
        private Matrix4x4 m_ProjectionMatrix;
        private bool m_HasProjectionMatrix;
        private Matrix4x4 m_WorldToCameraMatrix;
        private bool m_HasWorldToCameraMatrix;

        private static List<Camera> EnabledCameras() {
            List<Camera> result = new List<Camera>();
            foreach (Camera camera in FindObjectsOfType<Camera>()) {
                if (camera.isActiveAndEnabled) {
                    result.Add(camera);
                }
            }
            return result;
        }

        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main {
            get {
                foreach (Camera camera in EnabledCameras()) {
                    if (camera.CompareTag("MainCamera")) {
                        return camera;
                    }
                }
                return null;
            }
        }

        public RenderTexture targetTexture { get; set; }

        /// <summary>Normalised viewport rectangle, kept inside 0..1 as the engine keeps it.</summary>
        public Rect rect {
            get { return m_Rect; }
            set {
                float xMin = Mathf.Clamp01(value.xMin);
                float yMin = Mathf.Clamp01(value.yMin);
                float xMax = Mathf.Clamp01(value.xMax);
                float yMax = Mathf.Clamp01(value.yMax);
                m_Rect = new Rect(xMin, yMin, Math.Max(0f, xMax - xMin), Math.Max(0f, yMax - yMin));
            }
        }

        private float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        private float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect {
            get {
                float w = TargetWidth;
                float h = TargetHeight;
                return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
            }
            set {
                float w = TargetWidth;
                float h = TargetHeight;
                rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }

        /// <summary>Width over height of the viewport, unless set.</summary>
        public float aspect {
            get {
                if (m_HasAspect) {
                    return m_Aspect;
                }
                float h = m_Rect.height * TargetHeight;
                return h > 0f ? m_Rect.width * TargetWidth / h : 1f;
            }
            set {
                m_Aspect = value;
                m_HasAspect = true;
            }
        }

        /// <summary>Looks down its forward axis: the view matrix is the unscaled transform inverted, z negated.</summary>
        public Matrix4x4 worldToCameraMatrix {
            get {
                if (m_HasWorldToCameraMatrix) {
                    return m_WorldToCameraMatrix;
                }
                Matrix4x4 cameraToWorld = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * cameraToWorld.inverse;
            }
            set {
                m_WorldToCameraMatrix = value;
                m_HasWorldToCameraMatrix = true;
            }
        }

        /// <summary>OpenGL-style projection from the field of view (or size), aspect and clip planes, unless set.</summary>
        public Matrix4x4 projectionMatrix {
            get {
                if (m_HasProjectionMatrix) {
                    return m_ProjectionMatrix;
                }
                float near = m_NearClipPlane;
                float far = m_FarClipPlane;
                float a = aspect;
                Matrix4x4 m = new Matrix4x4();
                float f = 1f / (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad * 0.5f);
                m.m00 = f / a;
                m.m11 = f;
                m.m22 = -(far + near) / (far - near);
                m.m23 = -2f * far * near / (far - near);
                m.m32 = -1f;
                return m;
            }
            set {
                m_ProjectionMatrix = value;
                m_HasProjectionMatrix = true;
            }
        }

        // ---------------------------------------------------------------- projections

        /// <summary>x, y in 0..1 across the viewport; z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position) {
            Vector3 cameraSpace = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(cameraSpace.x, cameraSpace.y, cameraSpace.z, 1f);
            float w = clip.w == 0f ? 1e-7f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -cameraSpace.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position) {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        /// <summary>Pixel coordinates from the bottom-left of the screen; z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }
    }
}
