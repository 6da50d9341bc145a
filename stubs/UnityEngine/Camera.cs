// Stand-in for the Unity engine's Camera (with a real perspective projection), Screen and Cursor.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }
    public enum CursorLockMode { None, Locked, Confined }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public override string ToString() => width + " x " + height;
    }

    public struct DisplayInfo
    {
        public int width, height;
        public RectInt workArea;
        public string name;
    }

    public static class Screen
    {
        // The stand-in display: a 1920x1080 monitor whose whole area is the work area.
        const int DisplayW = 1920, DisplayH = 1080;
        public static int width { get; private set; } = 720;
        public static int height { get; private set; } = 1280;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// Always reports a 1920x1080 display, whatever monitor is attached. Unity instead reports
        /// the current monitor's resolution. mainWindowDisplayInfo below is fixed in the same way.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = DisplayW, height = DisplayH };
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = DisplayW, height = DisplayH, workArea = new RectInt(0, 0, DisplayW, DisplayH), name = "Stand-in display" };
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size shows in width and height at once. Unity applies a resolution switch
            // only when the current frame ends.
            if (width > 0 && height > 0) { Screen.width = width; Screen.height = height; }
            fullScreenMode = fullscreenMode;
        }
        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        internal static void Reset() { width = 720; height = 1280; fullScreenMode = FullScreenMode.Windowed; }
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        internal static void Reset() { lockState = CursorLockMode.None; visible = true; }
    }

    public class Camera : Behaviour
    {
        // Enabled cameras of active scene objects, in creation order.
        static List<Camera> Live()
        {
            var l = new List<Camera>();
            for (int i = 0; i < Host.objects.Count; i++)
            {
                var g = Host.objects[i];
                if (g.destroyed || !g.activeInHierarchy) continue;
                foreach (var c in g.comps) if (c is Camera cam && !cam.destroyed && cam.enabled) l.Add(cam);
            }
            return l;
        }
        public static Camera main => Live().Find(c => c.gameObject.tag == "MainCamera");
        public static Camera[] allCameras => Live().ToArray();

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public bool allowHDR { get; set; } = true;
        public float depth { get; set; }
        public float fieldOfView { get; set; } = 60f;   // vertical, degrees
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        float setAspect = -1f;
        public float aspect { get => setAspect > 0 ? setAspect : (float)Screen.width / Screen.height; set => setAspect = value; }
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        // The projection (OpenGL convention, as the engine reports it): computed from fieldOfView, aspect
        // and the clip planes unless set; ResetProjectionMatrix goes back to the computed one.
        bool customProj; Matrix4x4 proj;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProj) return proj;
                float n = nearClipPlane, f = farClipPlane, a = aspect;
                var m = new Matrix4x4();
                float t = (float)Math.Tan(fieldOfView * 0.5 * Math.PI / 180.0);
                m.m00 = 1f / (t * a); m.m11 = 1f / t; m.m22 = -(f + n) / (f - n); m.m23 = -2f * f * n / (f - n); m.m32 = -1f;
                return m;
            }
            set { proj = value; customProj = true; }
        }
        public void ResetProjectionMatrix() { customProj = false; }

        // Viewport: (0,0) bottom-left, (1,1) top-right; z is the depth along the camera's forward axis.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, -c.z, 1f);   // view space looks down -z
            float w = Math.Abs(clip.w) < 1e-7f ? (clip.w < 0 ? -1e-7f : 1e-7f) : clip.w;
            return new Vector3(clip.x / w * 0.5f + 0.5f, clip.y / w * 0.5f + 0.5f, c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // The ray starts on the near plane and goes through the far plane's point, as in the engine.
        public Ray ViewportPointToRay(Vector3 pos)
        {
            Matrix4x4 inv = projectionMatrix.inverse;
            Vector3 At(float ndcZ)
            {
                Vector4 v = inv * new Vector4(2f * pos.x - 1f, 2f * pos.y - 1f, ndcZ, 1f);
                return transform.position + transform.rotation * new Vector3(v.x / v.w, v.y / v.w, -v.z / v.w);
            }
            Vector3 o = At(-1f);
            return new Ray(o, At(1f) - o);
        }
    }
}
