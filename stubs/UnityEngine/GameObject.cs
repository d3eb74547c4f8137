// Stand-in for the Unity engine: GameObject, the holder of components in the scene hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal bool m_DontDestroyOnLoad;
        private Transform m_Transform;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            tag = "Untagged";
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Transform.name = name;
            m_Components.Add(m_Transform);
            FrameLoop.Register(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components) AddComponent(type);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public string tag { get; set; }

        public int layer { get; set; }

        public bool isStatic { get; set; }

        public bool activeSelf { get { return m_ActiveSelf; } }

        public bool activeInHierarchy
        {
            get { return m_ActiveSelf && !m_Destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        [Obsolete("use activeSelf/SetActive")]
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            List<Behaviour> before = BehavioursInChildren().Where(b => b.isActiveAndEnabled).ToList();
            m_ActiveSelf = value;
            FrameLoop.HierarchyActivationChanged(this, before);
        }

        internal IEnumerable<Behaviour> BehavioursInChildren()
        {
            return transform.SelfAndDescendants().SelectMany(t => t.gameObject.m_Components.OfType<Behaviour>()).ToList();
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added");
                return null;
            }
            if (componentType == typeof(Transform)) return transform;
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_GameObject = this;
            component.name = name;
            m_Components.Add(component);
            FrameLoop.ComponentAdded(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(string className)
        {
            return AddComponent(FrameLoop.FindType(className));
        }

        public Component GetComponent(Type type)
        {
            return m_Components.FirstOrDefault(c => !c.m_Destroyed && type.IsInstanceOfType(c));
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            return m_Components.FirstOrDefault(c => !c.m_Destroyed && c.GetType().Name == type);
        }

        public Component[] GetComponents(Type type)
        {
            return m_Components.Where(c => !c.m_Destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        public T[] GetComponents<T>()
        {
            return GetComponents(typeof(T)).Cast<T>().ToArray();
        }

        public Component GetComponentInChildren(Type type)
        {
            return GetComponentsInChildren(type, false).FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return transform.SelfAndDescendants()
                .Where(t => includeInactive || t.gameObject.activeInHierarchy)
                .SelectMany(t => t.gameObject.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            FrameLoop.SendMessage(new[] { this }, methodName, value, options);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        /// <summary>Finds an active GameObject by name, or by a path such as "a/b".</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            string[] parts = name.TrimStart('/').Split('/');
            foreach (GameObject go in FrameLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.transform;
                bool match = true;
                for (int i = parts.Length - 2; i >= 0 && match; i--)
                {
                    t = t.parent;
                    match = t != null && t.name == parts[i];
                }
                if (match && (!name.StartsWith("/") || t.parent == null)) return go;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined matches nothing here and gives an empty array, or null
            // from FindWithTag, unlike Unity, which throws for an undefined tag.
            return FrameLoop.LiveGameObjects().Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // Unity gives a primitive its shaped mesh and a collider, while this stub adds an
            // empty Mesh and no collider.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            go.AddComponent<MeshRenderer>();
            return go;
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }
}
