// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour.
// The life cycle (Awake, OnEnable, Start, Update...) is called by FrameLoop, as Unity calls it.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }

        public Transform transform { get { return m_GameObject.transform; } }

        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public Component GetComponent(Type type)
        {
            return m_GameObject.GetComponent(type);
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public Component GetComponent(string type)
        {
            return m_GameObject.GetComponent(type);
        }

        public Component[] GetComponents(Type type)
        {
            return m_GameObject.GetComponents(type);
        }

        public T[] GetComponents<T>()
        {
            return m_GameObject.GetComponents<T>();
        }

        public Component GetComponentInChildren(Type type)
        {
            return m_GameObject.GetComponentInChildren(type);
        }

        public T GetComponentInChildren<T>()
        {
            return m_GameObject.GetComponentInChildren<T>();
        }

        /// <summary>
        /// Checks inactive parents too, where Unity by default returns only components on active
        /// GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default(T);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren(type, includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return m_GameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            m_GameObject.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                bool was = isActiveAndEnabled;
                m_Enabled = value;
                FrameLoop.EnabledChanged(this, was);
            }
        }

        internal bool isActiveAndEnabled
        {
            // Internal here, public in Unity; it is also false once the behaviour is destroyed.
            get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            m_Coroutines.Add(coroutine);
            coroutine.MoveNext();
            return coroutine;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            m_Coroutines.RemoveAll(c => c.m_Routine == routine);
        }
    }
}
