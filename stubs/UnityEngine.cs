// Stand-in for the Unity engine (UnityEngine and UnityEngine.UI), which can't be had here: only the
// members the plug-in calls, and a player loop that the host drives by hand through
// GameObject.SendMessage. Nothing is rendered: GUI.Label writes one console line for each label,
// with where it lands on the screen, and GUI.DrawTexture draws nothing.
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Unity destroys at the end of the frame; this stand-in does it at once.
        public static void Destroy(Object obj)
        {
            var component = obj as Component;
            // Only components are removed here; a GameObject passed in is left as it is, whereas
            // Unity destroys it with its components and children.
            if (component == null)
                return;
            component.gameObject.components.Remove(component);
            Call(component, "OnDestroy");
        }

        // Engine messages reach private methods too.
        internal static void Call(object target, string method)
        {
            var info = target.GetType().GetMethod(method,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                System.Type.EmptyTypes, null);
            if (info != null)
                info.Invoke(target, null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
        }

        public Transform transform { get; private set; }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            // Only the flag changes: unlike Unity, no OnEnable or OnDisable message reaches the
            // components.
            active = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            // A RectTransform takes the place of the plain Transform, as in the engine.
            var replacement = component as Transform;
            if (replacement != null)
            {
                if (transform != null)
                {
                    components.Remove(transform);
                    replacement.parent = transform.parent;
                }
                transform = replacement;
            }
            components.Add(component);
            // Awake runs at once even when the object or a parent is inactive, while Unity waits
            // until the object becomes active; OnEnable is never sent.
            Call(component, "Awake");
            return component;
        }

        public void SendMessage(string methodName)
        {
            // A method that no component has is skipped silently, while Unity's SendMessage logs
            // an error by default; an inactive object still gets the message here, which Unity
            // does not send it.
            foreach (var component in components.ToArray())
                Call(component, methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponentInParent<T>() where T : Component
        {
            // Inactive objects are searched too, while Unity by default skips components on
            // inactive GameObjects.
            for (var node = transform; node != null; node = node.parent)
                foreach (var component in node.gameObject.components)
                    if (component is T)
                        return (T)component;
            return null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled
        {
            get { return enabled && gameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentNode;

        public Transform parent
        {
            get { return parentNode; }
            set
            {
                if (parentNode != null)
                    parentNode.children.Remove(this);
                parentNode = value;
                if (value != null)
                    value.children.Add(this);
            }
        }

        public Transform Find(string childName)
        {
            // Only direct children match, by exact name; a path with slashes, which Unity follows
            // down the hierarchy, finds nothing here.
            foreach (var child in children)
                if (child.gameObject.name == childName)
                    return child;
            return null;
        }
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>
        /// What the rectangle covers on the screen, in pixels with y up from the bottom; this
        /// stand-in has no layout, so the host sets it.
        /// </summary>
        public Rect screenRect;

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = screenRect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0F);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0F);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0F);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0F);
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
    }

    public sealed class Camera : Behaviour
    {
    }

    public static class RectTransformUtility
    {
        // The stand-in's world space is screen space, whichever camera looks at it.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return new Vector2(worldPoint.x, worldPoint.y);
        }
    }

    public static class Screen
    {
        public static int width { get; private set; }
        public static int height { get; private set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // Takes effect at once, while Unity applies a new resolution only after the current
            // frame ends.
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return a < b ? a : b;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : value > max ? max : value;
        }

        public static float Pow(float f, float p)
        {
            return (float)System.Math.Pow(f, p);
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity
        {
            get { return new Quaternion { w = 1F }; }
        }
    }

    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            // The rotation of a unit quaternion, its columns scaled, then the translation.
            return new Matrix4x4
            {
                m00 = (1F - 2F * (q.y * q.y + q.z * q.z)) * s.x,
                m01 = 2F * (q.x * q.y - q.z * q.w) * s.y,
                m02 = 2F * (q.x * q.z + q.y * q.w) * s.z,
                m03 = pos.x,
                m10 = 2F * (q.x * q.y + q.z * q.w) * s.x,
                m11 = (1F - 2F * (q.x * q.x + q.z * q.z)) * s.y,
                m12 = 2F * (q.y * q.z - q.x * q.w) * s.z,
                m13 = pos.y,
                m20 = 2F * (q.x * q.z - q.y * q.w) * s.x,
                m21 = 2F * (q.y * q.z + q.x * q.w) * s.y,
                m22 = (1F - 2F * (q.x * q.x + q.y * q.y)) * s.z,
                m23 = pos.z,
            };
        }

        internal Vector3 MultiplyPoint3x4(Vector3 p)
        {
            return new Vector3(m00 * p.x + m01 * p.y + m02 * p.z + m03,
                m10 * p.x + m11 * p.y + m12 * p.z + m13, m20 * p.x + m21 * p.y + m22 * p.z + m23);
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white
        {
            get { return new Color(1F, 1F, 1F, 1F); }
        }
    }

    public struct Color32
    {
        public byte r, g, b, a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255F, c.g / 255F, c.b / 255F, c.a / 255F);
        }
    }

    public class Texture2D
    {
        public static readonly Texture2D whiteTexture = new Texture2D();
    }

    public enum EventType
    {
        Repaint,
        Layout,
    }

    public sealed class Event
    {
        /// <summary>
        /// The event being handled; the host sets it before it sends OnGUI.
        /// </summary>
        public static Event current;
        public EventType type;
    }

    public enum TextAnchor
    {
        MiddleLeft,
        MiddleRight,
    }

    public enum TextClipping
    {
        Clip,
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public TextClipping clipping;
        public bool richText;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
        public TextAnchor alignment;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            // Only these five settings are copied, while Unity's copy constructor copies the whole
            // style.
            clipping = other.clipping;
            richText = other.richText;
            fontSize = other.fontSize;
            normal.textColor = other.normal.textColor;
            alignment = other.alignment;
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
        public static Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(), Quaternion.identity,
            new Vector3(1F, 1F, 1F));
        public static Color color = Color.white;

        public static void DrawTexture(Rect position, Texture2D image)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            var low = matrix.MultiplyPoint3x4(new Vector3(position.x, position.y, 0F));
            var high = matrix.MultiplyPoint3x4(
                new Vector3(position.x + position.width, position.y + position.height, 0F));
            System.Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
                "label at ({0:0.#}, {1:0.#}) size {2:0.#}x{3:0.#}: {4}",
                low.x, low.y, high.x - low.x, high.y - low.y, text));
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
    }
}
