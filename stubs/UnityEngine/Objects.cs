// A plain stand-in for Unity's engine, written for this project: the scene's objects and
// components that src/ calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Copies the object, its components and children into the loaded scene.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = Copy(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static GameObject Copy(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name) { tag = original.tag };
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.parent = parent;
            foreach (var component in original.components.Where(c => !(c is Transform)))
                component.CopyTo(copy);
            foreach (var child in original.transform.children)
                Copy(child.gameObject, copy.transform);
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => All<T>().FirstOrDefault();

        internal static List<T> All<T>() => Application.Scene.SelectMany(o => o.components).OfType<T>().ToList();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>A new object joins the loaded scene.</summary>
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Application.Scene.Add(this);
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>The object's own components of that type, then those of all below it.</summary>
        public T[] GetComponentsInChildren<T>() => components.OfType<T>()
            .Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>
        /// A tag with no object gives null here. Unity also gives null for that, but throws for a
        /// tag that was never defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject[] FindGameObjectsWithTag(string tag) => Application.Scene.Where(o => o.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public AudioSource audio => GetComponent<AudioSource>();
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal void CopyTo(GameObject target)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = target;
            if (copy is MonoBehaviour behaviour)
                behaviour.started = false;
            target.components.Add(copy);
        }
    }

    public class Transform : Component
    {
        Vector3 _position;
        Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>Children keep their offset when the position moves.</summary>
        public Vector3 position
        {
            get => _position;
            set
            {
                foreach (var child in children)
                    child.position += value - _position;
                _position = value;
            }
        }

        public Quaternion rotation { get; set; } = new Quaternion(0, 0, 0, 1);

        /// <summary>The rotation's z axis; set, it turns the rotation to face it with y kept up.</summary>
        public Vector3 forward
        {
            get
            {
                var q = rotation;
                return new Vector3(2 * (q.x * q.z + q.w * q.y), 2 * (q.y * q.z - q.w * q.x), 1 - 2 * (q.x * q.x + q.y * q.y));
            }
            set
            {
                var v = Vector3.Normalize(value);
                double yaw = System.Math.Atan2(v.x, v.z) / 2, pitch = -System.Math.Asin(v.y) / 2;
                float sy = (float)System.Math.Sin(yaw), cy = (float)System.Math.Cos(yaw);
                float sp = (float)System.Math.Sin(pitch), cp = (float)System.Math.Cos(pitch);
                rotation = new Quaternion(cy * sp, sy * cp, -sy * sp, cy * cp);
            }
        }

        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                _parent?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    /// <summary>The stand-in's shape for every collider: a box of this size around the position.</summary>
    public class Collider : Behaviour
    {
        public bool isTrigger;
        public Vector3 size = new Vector3(1, 1, 1);

        internal float Min(int axis) => transform.position[axis] - size[axis] / 2;
        internal bool Contains(Vector3 point) => Enumerable.Range(0, 3).All(i => point[i] >= Min(i) && point[i] <= Min(i) + size[i]);
    }

    public class MeshCollider : Collider { }

    public class BoxCollider : Collider { }

    /// <summary>Moves with no collision response; entering a trigger's box sends OnTriggerEnter.</summary>
    public class CharacterController : Collider
    {
        public void Move(Vector3 motion)
        {
            var from = transform.position;
            transform.position = from + motion;
            foreach (var trigger in All<Collider>().Where(c => c.enabled && c.isTrigger && !c.Contains(from) && c.Contains(transform.position)))
                foreach (var behaviour in trigger.gameObject.components.OfType<MonoBehaviour>().ToList())
                    Engine.Send(behaviour, "OnTriggerEnter", this);
        }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// This is a plain field that hands back the shared Material. In Unity, reading material
        /// gives the renderer its own copy on first use.
        /// </summary>
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Color color;
    }

    /// <summary>There is no clip to end the sound: once played, it stays playing.</summary>
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize;
        /// <summary>
        /// This takes the first object tagged MainCamera and ignores enabled. Unity's Camera.main
        /// is the first enabled camera with that tag.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }
}
