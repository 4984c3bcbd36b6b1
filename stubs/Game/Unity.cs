// Stand-in of the Unity engine types the mod calls (objects, hierarchy, time, maths, camera, physics against
// the world's flat floor, random numbers, input), written from the mod's calls. Objects created here live in
// the stand-in world unless they belong to a prefab.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameStandIn;
using Il2CppInterop.Runtime.InteropTypes;

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>Stand-in of an IL2CPP wrapper: every object has its own native pointer.</summary>
    public class Il2CppObjectBase
    {
        private static long _nextPointer = 0x1000;

        public Il2CppObjectBase() => RenewPointer();

        public IntPtr Pointer { get; private set; }

        /// <summary>
        /// Pointers come from a static counter here, not from a native IL2CPP object as in
        /// Il2CppInterop.
        /// </summary>
        internal void RenewPointer() => Pointer = new IntPtr(_nextPointer += 0x10);
    }
}

namespace UnityEngine
{
    public class Object : Il2CppObjectBase
    {
        private string _name;

        public string name
        {
            get => this is Component c ? c.gameObject.name : _name;
            set
            {
                if (this is Component c)
                    c.gameObject.name = value;
                else
                    _name = value;
            }
        }

        /// <summary>False once destroyed; Unity's == then reports the object as null.</summary>
        internal virtual bool IsAlive => true;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || !a.IsAlive;
            var bNull = b is null || !b.IsAlive;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => ReferenceEquals(this, other);

        public override int GetHashCode() => Pointer.GetHashCode();

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.Live.SelectMany(g => g.Components).OfType<T>().Where(c => c != null).ToArray();

        /// <summary>Copies the whole hierarchy; references between its parts point into the copy.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var copy = CloneTree(original, null, map);
            foreach (var component in map.Values.OfType<Component>())
                RemapFields(component, map);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var component in copy.GetComponentsInChildren<MonoBehaviour>(true))
                component.Awake();
            return copy;
        }

        /// <summary>Destroys the object and, for a GameObject, everything under it.</summary>
        public static void Destroy(Object obj)
        {
            // A component passed here destroys its whole GameObject, and does so at once. Unity
            // removes only that component, after the current frame's update.
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            go?.MarkDestroyed();
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetParent(parent);
            foreach (var component in source.Components.Where(c => c is not Transform))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.RenewPointer();
                clone.gameObject = go;
                go.Components.Add(clone);
                map[component] = clone;
            }

            foreach (var child in source.transform.Children)
                CloneTree(child.gameObject, go.transform, map);
            return go;
        }

        private static void RemapFields(Component component, Dictionary<Object, Object> map)
        {
            for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(component);
                    if (value is Object o && map.TryGetValue(o, out var copy))
                        field.SetValue(component, copy);
                    else if (value is ICopiedWithObject synced)
                        field.SetValue(component, synced.Copy());
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new();

        private bool _destroyed;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Components.Add(transform);
            Live.Add(this);
        }

        public Transform transform { get; }

        internal List<Component> Components { get; } = new();

        internal override bool IsAlive => !_destroyed;

        /// <summary>
        /// AddComponent runs no Awake in this stub, which calls Awake only from Instantiate. Unity
        /// calls a MonoBehaviour's Awake as it is added to an active object.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => Components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// In this stub includeInactive is ignored by both methods. Objects have no active state,
        /// so every child is searched, whereas Unity skips inactive children when the flag is
        /// false.
        /// </summary>
        public T GetComponentInChildren<T>(bool includeInactive) where T : class =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        /// <summary>This object's components, then each child's, in hierarchy order.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class =>
            Components.OfType<T>().Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        /// <summary>Takes the object out of the world: it becomes a prefab that only Instantiate copies.</summary>
        internal void MakePrefab()
        {
            Live.Remove(this);
            foreach (var child in transform.Children)
                child.gameObject.MakePrefab();
        }

        internal void MarkDestroyed()
        {
            Live.Remove(this);
            _destroyed = true;
            foreach (var child in transform.Children)
                child.gameObject.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        internal override bool IsAlive => gameObject != null;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs once on each live copy a prefab is instantiated into.</summary>
        protected internal virtual void Awake()
        {
        }
    }

    public sealed class Transform : Component
    {
        private Transform _parent;

        internal List<Transform> Children { get; } = new();

        public Transform parent => _parent;

        /// <summary>
        /// Position and rotation are stored per transform and never combined with the parent's.
        /// Moving a parent therefore leaves its children in place, unlike Unity.
        /// </summary>
        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 eulerAngles => rotation.eulerAngles;

        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public void SetParent(Transform parent)
        {
            _parent?.Children.Remove(this);
            _parent = parent;
            parent?.Children.Add(this);
        }

        /// <summary>A child by exact names, one '/'-separated name a level.</summary>
        public Transform Find(string path)
        {
            var current = this;
            foreach (var part in path.Split('/'))
            {
                current = current.Children.FirstOrDefault(c => c.gameObject.name == part && c.gameObject != null);
                if (current == null)
                    return null;
            }

            return current;
        }
    }

    /// <summary>A part of a component (a synced value) that a copied object gets its own copy of.</summary>
    internal interface ICopiedWithObject
    {
        object Copy();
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

        public static Vector3 down => new(0f, -1f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:0.0}, {y:0.0}, {z:0.0})";
    }

    /// <summary>A rotation kept as pitch (x) and yaw (y) in degrees; roll is not used here.</summary>
    public struct Quaternion
    {
        private const float Rad = (float)(Math.PI / 180.0);
        private float _pitch;
        private float _yaw;

        public static Quaternion identity => default;

        public Vector3 eulerAngles => new(Wrap(_pitch), Wrap(_yaw), 0f);

        public static Quaternion Euler(float x, float y, float z) => new() { _pitch = x, _yaw = y };

        public static Quaternion LookRotation(Vector3 forward)
        {
            var flat = MathF.Sqrt(forward.x * forward.x + forward.z * forward.z);
            return Euler(-MathF.Atan2(forward.y, flat) / Rad, MathF.Atan2(forward.x, forward.z) / Rad, 0f);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            // Only the forward axis is turned, which is all the callers use.
            var pitch = q._pitch * Rad;
            var yaw = q._yaw * Rad;
            return new Vector3(MathF.Sin(yaw) * MathF.Cos(pitch), -MathF.Sin(pitch), MathF.Cos(yaw) * MathF.Cos(pitch)) * v.z;
        }

        private static float Wrap(float degrees) => (degrees % 360f + 360f) % 360f;
    }

    public static class Time
    {
        /// <summary>
        /// Seconds since the game started; the world's frame loop advances it. The game has run a minute
        /// (title screen, menus) before the first command.
        /// </summary>
        public static float unscaledTime { get; internal set; } = 60f;
    }

    public static class Random
    {
        private static System.Random _random = new();

        /// <summary>
        /// A seed gives System.Random's sequence, not the numbers Unity's own generator gives for
        /// the same seed.
        /// </summary>
        public static void InitState(int seed) => _random = new System.Random(seed);

        /// <summary>A whole number from min up to, not including, max.</summary>
        public static int Range(int minInclusive, int maxExclusive) => _random.Next(minInclusive, maxExclusive);
    }

    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// World sets this directly, whereas Unity looks up an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get; internal set; }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide,
    }

    public struct RaycastHit
    {
        public Vector3 point;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        /// <summary>Casts against the world's floor: a flat, bounded area at one height.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // layerMask and queryTriggerInteraction are ignored, only the floor can be hit, and
            // hitInfo gets just its point. Unity tests the colliders on the masked layers and
            // fills the hit's other fields.
            hitInfo = default;
            var length = MathF.Sqrt(direction.sqrMagnitude);
            if (direction.y == 0f || length == 0f)
                return false;

            var distance = (World.FloorHeight - origin.y) / (direction.y / length);
            var point = origin + direction * (distance / length);
            if (distance < 0f || distance > maxDistance || !World.IsOnFloor(point.x, point.z))
                return false;

            hitInfo.point = point;
            return true;
        }
    }

    public enum KeyCode
    {
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => InputSystem.Keyboard.current.Key(key - KeyCode.F1 + 1).wasPressedThisFrame;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public sealed class KeyControl
    {
        /// <summary>True for the one frame after the key went down.</summary>
        public bool wasPressedThisFrame { get; internal set; }
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    /// <summary>The host's keyboard: function keys F1 to F12.</summary>
    public sealed class Keyboard
    {
        private readonly KeyControl[] _functionKeys = Enumerable.Range(0, 12).Select(_ => new KeyControl()).ToArray();

        public static Keyboard current { get; } = new();

        public KeyControl f1Key => Key(1);
        public KeyControl f2Key => Key(2);
        public KeyControl f3Key => Key(3);
        public KeyControl f4Key => Key(4);
        public KeyControl f5Key => Key(5);
        public KeyControl f6Key => Key(6);
        public KeyControl f7Key => Key(7);
        public KeyControl f8Key => Key(8);
        public KeyControl f9Key => Key(9);
        public KeyControl f10Key => Key(10);
        public KeyControl f11Key => Key(11);
        public KeyControl f12Key => Key(12);

        internal KeyControl Key(int number) => _functionKeys[number - 1];

        internal void ReleaseAll()
        {
            foreach (var key in _functionKeys)
                key.wasPressedThisFrame = false;
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Button : Behaviour
    {
    }
}

namespace Il2CppTMPro
{
    public sealed class TMP_Text : UnityEngine.Behaviour
    {
        public string text { get; set; } = "";
    }
}

namespace Il2CppSystem
{
    /// <summary>An IL2CPP nullable; the mod only passes an empty one.</summary>
    public sealed class Nullable<T> where T : struct
    {
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public sealed class List<T> : System.Collections.Generic.IEnumerable<T>
    {
        private readonly System.Collections.Generic.List<T> _items = new();

        public int Count => _items.Count;

        public T this[int index] { get => _items[index]; set => _items[index] = value; }

        public void Add(T item) => _items.Add(item);

        public void RemoveAt(int index) => _items.RemoveAt(index);

        public System.Collections.Generic.IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Dictionary<TKey, TValue>
    {
        private readonly System.Collections.Generic.Dictionary<TKey, TValue> _items = new();

        public TValue this[TKey key] { set => _items[key] = value; }

        public System.Collections.Generic.IEnumerable<TValue> Values => _items.Values;

        public bool TryGetValue(TKey key, out TValue value) => _items.TryGetValue(key, out value);

        public bool Remove(TKey key) => _items.Remove(key);

        public void Clear() => _items.Clear();
    }
}
