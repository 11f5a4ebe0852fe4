// Stand-in for the Unity engine (UnityEngine): a plain object tree, the frame loop
// (Frame.Step), input, time, cursor, player prefs and the system language. No rendering.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();
        public string name;

        public Object() { All.Add(this); }

        /// <summary>
        /// This Destroy acts at once, taking the children and every component out of All
        /// immediately; Unity defers Destroy to the end of the frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is GameObject go)
            {
                for (int i = go.transform.childCount - 1; i >= 0; i--) Destroy(go.transform.GetChild(i).gameObject);
                go.transform.SetParent(null, false);
                foreach (Component c in go.components) All.Remove(c);
                All.Remove(go.transform);
            }
            All.Remove(o);
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            All.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new RectTransform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) { _active = value; }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            components.Add(c);
            // Awake runs here even on an inactive object, and OnEnable and Start are never called.
            // Unity waits for the object to be active before Awake and runs Start before the first
            // Update.
            Frame.Call(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            return found;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component { }

    /// <summary>Awake runs when it is added; Update every frame while its object is active.</summary>
    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        readonly List<Transform> _children = new List<Transform>();
        internal Transform parent;
        public Vector3 localPosition;

        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        /// <summary>
        /// worldPositionStays is ignored and localPosition is left as it was; Unity, given true,
        /// recomputes the local position to keep the world position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax;
    }

    public sealed class Canvas : Behaviour
    {
        public int sortingOrder;
    }

    /// <summary>The host's frame loop: time moves on, the pressed keys reach Input, Update runs.</summary>
    public static class Frame
    {
        public static void Step(float seconds, params KeyCode[] pressed)
        {
            Time.unscaledTime += seconds;
            Input.pressed = pressed;
            foreach (MonoBehaviour b in Object.All.OfType<MonoBehaviour>().ToList())
                if (Object.All.Contains(b) && b.gameObject.activeInHierarchy) Call(b, "Update");
            Input.pressed = new KeyCode[0];
        }

        internal static void Call(Component c, string method)
        {
            try
            {
                c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                // As the engine does, an exception is logged and the frame goes on.
                Console.WriteLine("[Exception] " + e.InnerException);
            }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode { None, Escape, N, F8, F9 }

    public static class Input
    {
        internal static KeyCode[] pressed = new KeyCode[0];
        public static bool GetKeyDown(KeyCode key) => Array.IndexOf(pressed, key) >= 0;
    }

    public static class Cursor
    {
        public static bool visible;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory for this process, unlike Unity's PlayerPrefs, which keeps
        /// them between runs.
        /// </summary>
        static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();
        public static int GetInt(string key, int defaultValue) => Ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Ints[key] = value; }
    }

    public enum SystemLanguage { English, French }

    public static class Application
    {
        public static SystemLanguage systemLanguage =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "fr" ? SystemLanguage.French : SystemLanguage.English;
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().ToArray();
    }

    public static class Random
    {
        static readonly System.Random Draw = new System.Random();
        public static int Range(int min, int max) => Draw.Next(min, max);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Abs(int value) => Math.Abs(value);
        public static float Clamp(float value, float min, float max) => Math.Min(max, Math.Max(min, value));
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter }

    public sealed class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }
}
