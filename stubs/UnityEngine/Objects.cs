// A plain stand-in for the Unity engine, not Unity itself: scene objects, components and their lifecycle
// (Awake, then OnEnable, when a GameObject is or becomes active), and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is Component component)
                component.gameObject.components.Remove(component);
            else if (obj is GameObject go)
                GameObject.all.Remove(go);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        /// <summary>
        /// Only this object's own flag counts here, unlike Unity, which uses activeInHierarchy, so
        /// an inactive parent does not hold back Awake and OnEnable.
        /// </summary>
        private bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            // The Transform is not put in components, so GetComponent<Transform>() gives null
            // here, unlike Unity, which returns this transform.
            transform = new Transform { gameObject = this };
            all.Add(this);
        }

        public Transform transform { get; }

        /// <summary>The active scene; a prefab asset has none (default), which a test may set.</summary>
        public Scene scene { get; set; } = SceneManager.GetActiveScene();

        public GameObject gameObject { get { return this; } }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (active && component is MonoBehaviour behaviour)
                behaviour.Enable();
            return component;
        }

        /// <summary>
        /// Deactivating calls no OnDisable here, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            bool activating = value && !active;
            active = value;
            if (activating)
                foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToList())
                    behaviour.Enable();
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }
    }

    public class Transform : Component
    {
        public Transform parent { get; set; }
    }

    public class MonoBehaviour : Component
    {
        private bool awake;

        internal void Enable()
        {
            if (!awake)
            {
                awake = true;
                Call("Awake");
            }
            Call("OnEnable");
        }

        private void Call(string method)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (m != null)
                m.Invoke(this, null);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    public static class Resources
    {
        /// <summary>Loads the file under the Resources folder beside the program whose path, less its last extension, is path.</summary>
        public static T Load<T>(string path) where T : Object
        {
            // Reads files beside the program at run time and only ever makes a TextAsset, so any T
            // a TextAsset is not gives null, unlike Unity, which loads built assets of any type.
            string wanted = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(wanted);
            if (!Directory.Exists(dir))
                return null;
            foreach (string file in Directory.GetFiles(dir))
            {
                if (Path.GetFileNameWithoutExtension(file) == Path.GetFileName(wanted))
                    return new TextAsset(File.ReadAllBytes(file)) as T;
            }
            return null;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all)
            {
                if (go is T t)
                    found.Add(t);
                found.AddRange(go.components.OfType<T>());
            }
            return found.ToArray();
        }
    }
}
