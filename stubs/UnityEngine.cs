// Stand-in for the Unity engine (UnityEngine), which can't run here. It holds the members that
// src/ calls, doing what the engine does with them, and the few that a host (example/, tests/)
// needs to play Unity's part: GameObject.SetActive to create a scene's objects inactive,
// JsonUtility.FromJsonOverwrite to set their inspector values, Engine.PlayFrame to play frames,
// and Engine.Offline and Engine.ClosesRewardedVideosEarly, which the ad stand-ins read, to play
// the device and the player. PlayerPrefs are kept in PlayerPrefs.json beside the host's program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>
        /// src/ destroys only GameObjects.
        /// </summary>
        public static void Destroy(Object obj) => (obj as GameObject)?.DestroyNow();

        /// <summary>
        /// No scene is ever loaded here, so every object is kept anyway.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        /// <summary>
        /// As in Unity, a destroyed object equals null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

        public GameObject(string name)
        {
            all.Add(this);
        }

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Adds the [RequireComponent] types first, then lets the serializer give every null list
        /// an empty one; Awake and OnEnable follow at once on an active object, or when it is
        /// activated.
        /// </summary>
        public T AddComponent<T>() where T : MonoBehaviour => (T) AddComponent(typeof(T));

        MonoBehaviour AddComponent(Type type)
        {
            foreach (RequireComponentAttribute required in type.GetCustomAttributes(typeof(RequireComponentAttribute), true))
            {
                if (!components.Any(required.type.IsInstanceOfType))
                {
                    AddComponent(required.type);
                }
            }

            var component = (MonoBehaviour) Activator.CreateInstance(type);
            component.gameObject = this;
            foreach (var field in JsonUtility.SerializedFields(type))
            {
                if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>)
                    && field.GetValue(component) == null)
                {
                    field.SetValue(component, Activator.CreateInstance(field.FieldType));
                }
            }

            components.Add(component);
            if (activeSelf)
            {
                component.Enable();
            }

            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Deactivating disables the components and stops their coroutines; activating wakes the
        /// ones not yet awake and enables them.
        /// </summary>
        public void SetActive(bool value)
        {
            if (value == activeSelf || destroyed)
            {
                return;
            }

            activeSelf = value;
            if (!value)
            {
                Engine.StopCoroutines(this);
            }

            foreach (var component in components.ToArray())
            {
                if (destroyed)
                {
                    break;
                }

                if (value)
                {
                    component.Enable();
                }
                else
                {
                    component.Send("OnDisable");
                }
            }
        }

        internal void DestroyNow()
        {
            if (destroyed)
            {
                return;
            }

            destroyed = true;
            all.Remove(this);
            Engine.StopCoroutines(this);
            var awake = components.Where(component => component.awake).ToArray();
            foreach (var component in awake)
            {
                if (activeSelf)
                {
                    component.Send("OnDisable");
                }
            }

            foreach (var component in awake)
            {
                component.Send("OnDestroy");
            }

            components.ForEach(component => component.destroyed = true);
        }
    }

    public class MonoBehaviour : Object
    {
        internal bool awake;
        internal bool started;

        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public static void print(object message) => Debug.Log(message);

        internal void Enable()
        {
            if (!awake)
            {
                awake = true;
                Send("Awake");
            }

            if (!gameObject.destroyed)
            {
                Send("OnEnable");
            }
        }

        /// <summary>
        /// Calls a message method such as Awake or Update by name, as Unity does, where this class
        /// or a base class declares it.
        /// </summary>
        internal void Send(string message)
        {
            for (var type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                                     | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The engine's frame loop, which the host drives.
    /// </summary>
    public static class Engine
    {
        class Coroutine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public int frame;
            public double due;
        }

        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static List<Action> nextFrame = new List<Action>();
        static int frame;
        static double time;

        /// <summary>
        /// For the host, who plays the device and the player too: while offline no ad loads.
        /// </summary>
        public static bool Offline { get; set; }

        /// <summary>
        /// For the host: the player closes each rewarded video before its end.
        /// </summary>
        public static bool ClosesRewardedVideosEarly { get; set; }

        /// <summary>
        /// Plays one frame: Start, once, on the active components not yet started, then Update,
        /// then the coroutines that are due, then what the SDKs left for this frame.
        /// </summary>
        public static void PlayFrame(float seconds)
        {
            var deferred = nextFrame;
            nextFrame = new List<Action>();
            frame++;
            time += seconds;

            foreach (var component in Components())
            {
                if (!component.started && component.gameObject.activeSelf && !component.destroyed)
                {
                    component.started = true;
                    component.Send("Start");
                }
            }

            foreach (var component in Components())
            {
                if (component.started && component.gameObject.activeSelf && !component.destroyed)
                {
                    component.Send("Update");
                }
            }

            foreach (var coroutine in coroutines.ToArray())
            {
                if (coroutines.Contains(coroutine) && coroutine.frame < frame && coroutine.due <= time)
                {
                    Step(coroutine);
                }
            }

            deferred.ForEach(action => action());
        }

        static MonoBehaviour[] Components() => GameObject.all.SelectMany(gameObject => gameObject.components).ToArray();

        /// <summary>
        /// Runs to the first yield at once; after WaitForSeconds it goes on once that much frame
        /// time has passed, after anything else on the next frame.
        /// </summary>
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (owner.destroyed || !owner.gameObject.activeSelf)
            {
                return;
            }

            var coroutine = new Coroutine { owner = owner, steps = routine };
            coroutines.Add(coroutine);
            Step(coroutine);
        }

        static void Step(Coroutine coroutine)
        {
            if (!coroutine.steps.MoveNext())
            {
                coroutines.Remove(coroutine);
                return;
            }

            coroutine.frame = frame;
            coroutine.due = time + (coroutine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
        }

        internal static void StopCoroutines(GameObject gameObject) =>
            coroutines.RemoveAll(coroutine => ReferenceEquals(coroutine.owner.gameObject, gameObject));

        /// <summary>
        /// For the SDK stand-ins: what a real SDK reports a while later comes on the next frame.
        /// </summary>
        internal static void NextFrame(Action action) => nextFrame.Add(action);

        /// <summary>
        /// For the SDK stand-ins: calls each handler but those of destroyed components, which the
        /// SDKs' long-lived events would otherwise keep calling when a host builds its scene again.
        /// </summary>
        internal static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            foreach (T handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                if (!(handler.Target is Object target) || target != null)
                {
                    call(handler);
                }
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public enum RuntimePlatform
    {
        Android,
        IPhonePlayer
    }

    public static class Application
    {
        /// <summary>
        /// The device that the host plays: Android unless it says otherwise.
        /// </summary>
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; }

        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    }

    public static class PlayerPrefs
    {
        class Prefs
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
        static Prefs prefs = File.Exists(path) ? JsonSerializer.Deserialize<Prefs>(File.ReadAllText(path)) : new Prefs();

        public static int GetInt(string key, int defaultValue) => prefs.Ints.TryGetValue(key, out var value) ? value : defaultValue;

        public static string GetString(string key, string defaultValue) =>
            prefs.Strings.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            prefs.Ints[key] = value;
        }

        public static void SetString(string key, string value)
        {
            DeleteKey(key);
            prefs.Strings[key] = value;
        }

        public static void DeleteKey(string key)
        {
            prefs.Ints.Remove(key);
            prefs.Strings.Remove(key);
        }

        public static void DeleteAll() => prefs = new Prefs();

        public static void Save() => File.WriteAllText(path, JsonSerializer.Serialize(prefs));
    }

    public static class JsonUtility
    {
        /// <summary>
        /// The Inspector's part: sets the fields that Unity serializes (public, or [SerializeField])
        /// from a JSON object; enums are given as numbers.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            var fields = SerializedFields(objectToOverwrite.GetType()).ToList();
            foreach (var property in JsonDocument.Parse(json).RootElement.EnumerateObject())
            {
                var field = fields.First(f => f.Name == property.Name);
                field.SetValue(objectToOverwrite, JsonSerializer.Deserialize(property.Value.GetRawText(), field.FieldType));
            }
        }

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (; type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                                                     | BindingFlags.DeclaredOnly))
                {
                    if (field.IsPublic || field.IsDefined(typeof(SerializeFieldAttribute)))
                    {
                        yield return field;
                    }
                }
            }
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float) Math.Sqrt(f);

        public static int CeilToInt(float f) => (int) Math.Ceiling(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponentAttribute : Attribute
    {
        public readonly Type type;

        public RequireComponentAttribute(Type type)
        {
            this.type = type;
        }
    }

    public class DisallowMultipleComponentAttribute : Attribute
    {
    }

    public class HelpURLAttribute : Attribute
    {
        public HelpURLAttribute(string url)
        {
        }
    }

    public class SerializeFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }
}

// Only imported by src/: declared empty.
namespace UnityEngine.UI
{
}

namespace UnityEngine.Events
{
}

namespace UnityEngine.SceneManagement
{
}

namespace UnityEngine.Advertisements
{
}
