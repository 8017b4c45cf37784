// Stand-in for the Unity engine's core (UnityEngine): a plain in-memory object tree with no rendering.
// Only the members the mod, the game stand-in and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = ++_nextId;

        public int GetInstanceID() => _id;

        /// <summary>Takes a game object out of its parent, so it is no longer found in the tree.</summary>
        public static void DestroyImmediate(Object obj)
        {
            // Anything other than a game object is left untouched here, and a detached object
            // stays usable and unequal to null. Unity instead destroys the object or component at
            // once and makes it compare equal to null.
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
            }
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        public string name;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            _components.Add(transform);
            foreach (Type type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Hiding a shown object disables its behaviours, as the engine does: their coroutines stop and OnDisable is called.</summary>
        public void SetActive(bool value)
        {
            // Activating calls no OnEnable here, and OnDisable reaches every behaviour, whether
            // enabled or not. Unity calls OnEnable when a behaviour's object becomes active in the
            // hierarchy, and calls OnDisable only on enabled behaviours.
            MonoBehaviour[] disabled = !value && activeInHierarchy ? GetComponentsInChildren<MonoBehaviour>(false) : new MonoBehaviour[0];
            activeSelf = value;
            foreach (MonoBehaviour behaviour in disabled)
            {
                behaviour.Disable();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds the component and calls its Awake, as the engine does.</summary>
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            _components.Add(component);
            // Awake runs at once even on an inactive object, and no OnEnable or Start follows.
            // Unity delays Awake until the object is active, then calls OnEnable and, before the
            // first update, Start.
            SendMessage(component, "Awake");
            return component;
        }

        /// <summary>Calls the component's own method of that name, if it has one.</summary>
        internal static void SendMessage(Component component, string methodName)
        {
            for (Type t = component.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(component, null);
                    break;
                }
            }
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf)
            {
                return;
            }
            found.AddRange(_components.OfType<T>());
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.Collect(found, includeInactive);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localScale { get; set; } = Vector3.one;

        public int childCount => _children.Count;

        public Transform GetChild(int index) => _children[index];

        /// <summary>Finds a direct child by name.</summary>
        public Transform Find(string name) => _children.Find(c => c.gameObject.name == name);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent != null)
            {
                parent._children.Remove(this);
                parent._children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Coroutine
    {
        internal bool Stopped;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly List<(MonoBehaviour Owner, Coroutine Coroutine, IEnumerator Routine)> _running = new List<(MonoBehaviour, Coroutine, IEnumerator)>();

        /// <summary>Runs the coroutine's first step now and each later step in a frame of RunFrames, as the engine does.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            // This starts even on an inactive object, where Unity refuses with an error.
            if (routine.MoveNext())
            {
                _running.Add((this, coroutine, routine));
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.Stopped = true;

        internal void Disable()
        {
            foreach ((MonoBehaviour owner, Coroutine coroutine, IEnumerator _) in _running)
            {
                if (owner == this)
                {
                    coroutine.Stopped = true;
                }
            }
            GameObject.SendMessage(this, "OnDisable");
        }

        /// <summary>The stand-in's player loop: each frame steps every running coroutine once.</summary>
        public static void RunFrames(int count)
        {
            // Each step waits exactly one frame whatever the routine yields. Unity honours yields
            // such as WaitForSeconds or another Coroutine.
            for (int frame = 0; frame < count; frame++)
            {
                _running.RemoveAll(r => r.Coroutine.Stopped);
                foreach ((MonoBehaviour _, Coroutine coroutine, IEnumerator routine) in _running.ToArray())
                {
                    if (!coroutine.Stopped && !routine.MoveNext())
                    {
                        coroutine.Stopped = true;
                    }
                }
            }
        }
    }

    public static class Time
    {
        /// <summary>One frame at 60 frames a second.</summary>
        public static float unscaledDeltaTime => 1f / 60f;
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 up => new Vector2(0f, 1f);

        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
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

        public static Vector3 one => new Vector3(1f, 1f, 1f);
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;

        public static int CeilToInt(float f) => (int)Math.Ceiling(f);

        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

        public static float Clamp01(float value) => Math.Min(Math.Max(value, 0f), 1f);

        public static float Sin(float f) => (float)Math.Sin(f);
    }
}
