// A plain stand-in for Unity's engine, written for this project: the frame loop, level loading,
// input feed, raycasts and logging that the engine does around src/'s scripts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The loop that the host calls once a frame.</summary>
    public static class Engine
    {
        internal static bool InFrame;

        /// <summary>Start on the scene's behaviours that have not started, then Update on all that
        /// were there when the frame began, then the host's render of the frame, then a pending
        /// level load.</summary>
        public static void Frame(float deltaTime, Action render = null)
        {
            Time.deltaTime = deltaTime;
            InFrame = true;
            var behaviours = Object.All<MonoBehaviour>().Where(b => b.enabled).ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in behaviours)
                Send(behaviour, "Update");
            InFrame = false;
            render?.Invoke();
            Application.LoadPending();
        }

        /// <summary>Calls a message method found by name; what it throws is logged and the frame goes on.</summary>
        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            var method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }
    }

    public static class Application
    {
        internal static List<GameObject> Scene = new List<GameObject>();
        static int? _pending;

        /// <summary>The host's build settings: what makes each level's scene, by build index.</summary>
        public static Action[] Levels = new Action[0];
        public static int loadedLevel { get; private set; }

        /// <summary>Within a frame the load waits for the frame's end.</summary>
        public static void LoadLevel(int index)
        {
            _pending = index;
            if (!Engine.InFrame)
                LoadPending();
        }

        internal static void LoadPending()
        {
            if (_pending is int index)
            {
                _pending = null;
                Scene = new List<GameObject>();
                loadedLevel = index;
                Levels[index]();
            }
        }
    }

    /// <summary>Fed by the host each frame.</summary>
    public static class Input
    {
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        public static readonly HashSet<string> ButtonsDown = new HashSet<string>();
        public static bool anyKey { get; set; }

        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0;
        public static bool GetButtonDown(string buttonName) => ButtonsDown.Contains(buttonName);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance).Length > 0;

        /// <summary>The enabled colliders whose box the ray enters within maxDistance; one whose box
        /// holds the origin is not hit.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            var hits = new List<RaycastHit>();
            foreach (var collider in Object.All<Collider>())
            {
                if (!collider.enabled || collider.Contains(ray.origin))
                    continue;
                // The stretch of the ray that lies within the box's bounds on every axis.
                float near = 0, far = maxDistance;
                for (int i = 0; i < 3; i++)
                {
                    float origin = ray.origin[i], direction = ray.direction[i];
                    float min = collider.Min(i), max = min + collider.size[i];
                    if (direction == 0)
                    {
                        far = origin < min || origin > max ? -1 : far;
                        continue;
                    }
                    float t1 = (min - origin) / direction, t2 = (max - origin) / direction;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far)
                    hits.Add(new RaycastHit { collider = collider });
            }
            return hits.ToArray();
        }
    }
}
