// A plain stand-in for the Unity engine, not Unity itself: texts, screen, camera and geometry as plain values.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 Min(Vector2 a, Vector2 b) { return new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y)); }

        public static Vector2 Max(Vector2 a, Vector2 b) { return new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y)); }

        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }

        public static Vector3 Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

        public static Vector3 Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }
    }

    public static class Mathf
    {
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, unlike Unity, which reports the actual window size.
        /// </summary>
        public static int width { get { return 1920; } }

        public static int height { get { return 1080; } }

        public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Component
    {
        public static Camera main { get; } = new Camera();

        public int pixelWidth { get { return Screen.width; } }

        public int pixelHeight { get { return Screen.height; } }

        /// <summary>
        /// Returns the point unchanged, unlike Unity, which projects it into pixel coordinates.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
    }

    public class Canvas : Component
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }
    }

    public class Renderer : Component
    {
        public Bounds bounds { get; set; }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Leaves the array as it is, unlike Unity, which fills it with the four corners.
        /// </summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }

        /// <summary>
        /// A RectTransform of its own with no gameObject, unlike Unity, where it is the object's
        /// own transform.
        /// </summary>
        public RectTransform rectTransform { get; } = new RectTransform();
    }

    public class InputField : MonoBehaviour
    {
        public Text textComponent { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }

        public bool IsValid() { return name != null; }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene { name = "Scene" }; }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>Present so that the namespace exists; src/ calls none of its members.</summary>
    public static class Assert
    {
    }
}
