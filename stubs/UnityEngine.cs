/*
 * Stand-in for the Unity engine (UnityEngine, with AddressableAssets and Networking), which no
 * registry serves. It does only the host mechanics the plug-in runs through: components on
 * GameObjects, Awake on AddComponent, Instantiate copying a GameObject with its components, and
 * SendMessage so the host can call Start, FixedUpdate and OnGUI. Vector3, Mathf and Color compute
 * for real; nothing is rendered, GUI.DrawTexture keeps each rectangle it is handed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Only null gives false here; Unity's operator also gives false for a destroyed object.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        /// <summary>
        /// Copies the GameObject and its components; fields that point at the original's
        /// components or at the original itself point at the copy's, and lists are copied. Awake
        /// runs on the copies.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // Unity also accepts a component and copies its GameObject; here anything but a
            // GameObject throws.
            var source = original as GameObject ?? throw new NotSupportedException("Only GameObjects are copied.");
            var copy = new GameObject(source.name + "(Clone)");
            var map = new Dictionary<object, object> { [source] = copy };
            foreach (var c in source.components)
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // whereas Unity's copy carries only serialized fields.
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (var clone in copy.components)
                for (var t = clone.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var v = f.GetValue(clone);
                        if (v != null && map.TryGetValue(v, out var mapped))
                            f.SetValue(clone, mapped);
                        else if (v is IList list && !(v is Array))
                        {
                            // Lists are the copy's own, as the engine's serialized copy makes them.
                            var own = (IList)Activator.CreateInstance(v.GetType());
                            foreach (var item in list) own.Add(item);
                            f.SetValue(clone, own);
                        }
                    }
            foreach (var clone in copy.components.ToList())
                clone.Call("Awake");
            return (T)(Object)copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// RequireComponent is not honoured here: required components are not added, unlike in
        /// Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            components.Add(c);
            c.Call("Awake");
            return c;
        }

        /// <summary>Calls the named method, with no arguments, on every component that has one.</summary>
        public void SendMessage(string methodName)
        {
            // A component without the method is skipped silently. Unity's SendMessage by default
            // logs an error when no component receives it.
            foreach (var c in components.ToList())
                c.Call(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Call(string methodName)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public class Sprite : Object { }

    public class Texture : Object { }

    /// <summary>Nothing is rendered, so the pixels are not kept.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }

        public void SetPixel(int x, int y, Color color) { }

        public void Apply() { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent) { }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized { get { float m = magnitude; return m > 1E-05f ? this / m : zero; } }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var delta = target - current;
            float d = delta.magnitude;
            return d <= maxDistanceDelta || d == 0f ? target : current + delta / d * maxDistanceDelta;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        /// <summary>Yaw about up, then pitch, so that the rotation's forward is the direction.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            double yaw = Math.Atan2(f.x, f.z) / 2, pitch = -Math.Asin(Mathf.Clamp(f.y, -1f, 1f)) / 2;
            float sy = (float)Math.Sin(yaw), cy = (float)Math.Cos(yaw), sx = (float)Math.Sin(pitch), cx = (float)Math.Cos(pitch);
            return new Quaternion(cy * sx, sy * cx, -sy * sx, cy * cx);
        }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public override string ToString() => $"(x:{x:F1}, y:{y:F1}, width:{width:F1}, height:{height:F1})";
    }

    public struct LayerMask
    {
        public int value;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Sin(float f) => (float)Math.Sin(f);

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    /// <summary>Set by the host that drives the frames and ticks.</summary>
    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime { get; set; } = 1f / 60f;
        public static float unscaledTime { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum EventType { Layout = 8, Repaint = 7 }

    public class Event
    {
        /// <summary>The event the host is dispatching to OnGUI.</summary>
        public static Event current { get; set; } = new Event { type = EventType.Repaint };

        public EventType type { get; set; }
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;

        /// <summary>Each rectangle drawn, with the tint it was drawn in; nothing is rendered.</summary>
        public static readonly List<(Rect rect, Color color)> Drawn = new List<(Rect, Color)>();

        public static void DrawTexture(Rect position, Texture image) => Drawn.Add((position, color));
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        static readonly Dictionary<object, Object> loaded = new Dictionary<object, Object>();

        /// <summary>
        /// The game's assets can't be had: each key gives one blank placeholder named after it,
        /// furnished by the game's stand-in with what such a prefab carries.
        /// </summary>
        public static ResourceManagement.AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object
        {
            if (!loaded.TryGetValue(key, out var asset))
                loaded[key] = asset = RoR2.Placeholders.Furnish(new GameObject(key.ToString()));
            return new ResourceManagement.AsyncOperationHandle<T>((T)asset);
        }
    }
}

namespace UnityEngine.ResourceManagement
{
    public struct AsyncOperationHandle<T>
    {
        readonly T result;

        public AsyncOperationHandle(T result) { this.result = result; }

        public T WaitForCompletion() => result;
    }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active { get; set; } = true;
    }
}
