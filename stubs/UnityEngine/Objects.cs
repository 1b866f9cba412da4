// Stand-in for the part of the Unity engine (UnityEngine) that holds and runs scripts:
// Object, GameObject, Component, MonoBehaviour, Transform, and the frame loop that Unity's player runs.
// Only what the scripts, the example and the tests call. Host is not Unity's: it is the host's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private string objectName;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : objectName; }
            set { if (this is Component c) c.gameObject.name = value; else objectName = value; }
        }

        /// <summary>Marks a GameObject to leave the scene at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Host.destroyed.Add((GameObject)obj);
        }

        /// <summary>Copies the original's components with their serialized fields into a new GameObject in the scene.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            foreach (Component component in original.components.Where(c => !(c is Transform)))
            {
                Component copy = clone.Attach(component.GetType());
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (Host.Serialized(field))
                    {
                        object value = field.GetValue(component);
                        field.SetValue(copy, value is Array array ? array.Clone() : value);
                    }
                }
            }
            clone.components.OfType<MonoBehaviour>().ToList().ForEach(b => Host.Send(b, "Awake"));
            return clone;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.scene.SelectMany(go => go.components).OfType<T>().ToArray();
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool inScene;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            if (inScene) Host.scene.Add(this);
            Attach(typeof(Transform));
        }

        public Transform transform => GetComponent<Transform>();

        internal Component Attach(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>Adds a component; a behaviour in the scene gets Awake at once.</summary>
        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            if (inScene && component is MonoBehaviour behaviour) Host.Send(behaviour, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>Calls the named message on each behaviour of this object that declares it.</summary>
        public void SendMessage(string methodName)
        {
            components.OfType<MonoBehaviour>().ToList().ForEach(b => Host.Send(b, methodName));
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
    }

    /// <summary>Not Unity's: the host's part that Unity's player plays, to build a scene and run its frames.</summary>
    public static class Host
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        /// <summary>Empties the scene.</summary>
        public static void NewScene()
        {
            scene.Clear();
            destroyed.Clear();
            pressed.Clear();
            Input.down.Clear();
        }

        /// <summary>A GameObject kept out of the scene, as a prefab asset: it never runs.</summary>
        public static GameObject Prefab(string name)
        {
            return new GameObject(name, false);
        }

        /// <summary>Keys pressed down in the next frame.</summary>
        public static void Press(params KeyCode[] keys)
        {
            pressed.UnionWith(keys);
        }

        /// <summary>One frame: Start on new behaviours, Update, LateUpdate, then the destroyed objects leave.</summary>
        public static void Frame()
        {
            Input.down.UnionWith(pressed);
            pressed.Clear();
            List<MonoBehaviour> behaviours = scene.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            behaviours.ForEach(b => Send(b, "Update"));
            behaviours.ForEach(b => Send(b, "LateUpdate"));
            foreach (GameObject gameObject in destroyed.Distinct().ToList())
            {
                gameObject.SendMessage("OnDestroy");
                scene.Remove(gameObject);
            }
            destroyed.Clear();
            Input.down.Clear();
        }

        /// <summary>A field that Unity serializes, shows in the inspector and copies on Instantiate: public or [SerializeField].</summary>
        public static bool Serialized(FieldInfo field)
        {
            return field.IsPublic || field.IsDefined(typeof(SerializeField));
        }

        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
}
