// Stand-in for UnityEngine.GameObject: a named object in the scene holding a Transform and
// components, with activation, tags and the component and object searches.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal readonly bool asset;
        internal string sceneName;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            asset = Engine.makingAsset;
            components.Add(new Transform { go = this });
            if (!asset)
            {
                Engine.Register(this);
            }
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && !asset && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
        /// <summary>
        /// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined
        /// in its tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, wasActive);
        }

        internal void SetScene(string sceneName)
        {
            this.sceneName = sceneName;
            foreach (Transform child in transform)
            {
                child.gameObject.SetScene(sceneName);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type.IsAbstract || type == typeof(Transform) || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: can't add a component of type " + type);
                return null;
            }
            return Attach(type);
        }

        internal Component Attach(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour && !asset)
            {
                Engine.behaviours.Add(behaviour);
                if (activeInHierarchy)
                {
                    Engine.Wake(behaviour);
                }
            }
            return component;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T[] GetComponents<T>()
        {
            return components.OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return components.Where(type.IsInstanceOfType).ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return InChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        IEnumerable<Component> InChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                yield break;
            }
            foreach (Component component in GetComponents(type))
            {
                yield return component;
            }
            foreach (Transform child in transform)
            {
                foreach (Component component in child.gameObject.InChildren(type, includeInactive))
                {
                    yield return component;
                }
            }
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            Engine.SendMessage(this, methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>The active object with this name, or with this path of names ("a/b", "/root/b").</summary>
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject candidate in Engine.objects.ToArray())
            {
                if (!candidate.activeInHierarchy)
                {
                    continue;
                }
                Transform current = candidate.transform;
                int index = parts.Length - 1;
                while (index >= 0 && current != null && current.name == parts[index])
                {
                    current = current.parent;
                    index--;
                }
                if (index < 0 && (!rooted || current == null))
                {
                    return candidate;
                }
            }
            return null;
        }
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
