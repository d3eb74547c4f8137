// Stand-in for the Unity engine: the player loop that Unity runs. It owns the live objects, calls the
// MonoBehaviour life cycle as Unity does (Awake and OnEnable on AddComponent, Start before the first Update,
// then FixedUpdate, Update, coroutines, LateUpdate and OnGUI each frame, Destroy at the end of the frame)
// and steps Time by a fixed frame time. The player and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class FrameLoop
    {
        private static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        private static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        private static readonly HashSet<Behaviour> s_Awoken = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> s_Enabled = new HashSet<Behaviour>();
        private static readonly HashSet<Behaviour> s_Started = new HashSet<Behaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();

        /// <summary>True once Application.Quit was called; the loop ends after the current frame.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Runs frames until the count is reached or the application quits; returns the frames run.</summary>
        public static int Run(int frames)
        {
            int run = 0;
            while (run < frames && !QuitRequested)
            {
                RunFrame();
                run++;
            }
            return run;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void RunFrame()
        {
            Time.Advance();
            foreach (Behaviour b in Live())
            {
                // The result of Start is dropped, so a Start written as an iterator never runs its
                // body, where Unity runs such a Start as a coroutine.
                if (s_Started.Add(b)) Call(b, "Start", null);
            }
            // Runs exactly once a frame with no physics step, where Unity runs it once per fixed
            // timestep that fits into the elapsed time, possibly zero.
            foreach (Behaviour b in Live()) Call(b, "FixedUpdate", null);
            foreach (Behaviour b in Live()) Call(b, "Update", null);
            // A disabled behaviour's coroutines pause and resume when it is enabled again. In
            // Unity, disabling a behaviour leaves its coroutines running, and deactivating its
            // GameObject stops them for good.
            foreach (MonoBehaviour b in Live().OfType<MonoBehaviour>())
            {
                foreach (Coroutine c in b.m_Coroutines.ToArray())
                {
                    if (!b.isActiveAndEnabled) break;
                    Run(() => c.MoveNext());
                    if (c.m_Done) b.m_Coroutines.Remove(c);
                }
            }
            foreach (Behaviour b in Live()) Call(b, "LateUpdate", null);
            // OnGUI gets one Repaint event a frame; Unity also calls it for a Layout event and for
            // each input event.
            Event.current = new Event { type = EventType.Repaint, mousePosition = Input.GuiMousePosition() };
            foreach (Behaviour b in Live()) Call(b, "OnGUI", null);
            Event.current = null;
            foreach (KeyValuePair<Object, float> entry in s_DestroyQueue.ToArray())
            {
                if (entry.Value > Time.time) continue;
                s_DestroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
            Input.EndFrame();
            if (QuitRequested)
            {
                // Nothing is destroyed afterwards, so OnDisable and OnDestroy are not called on
                // quit, unlike in Unity.
                foreach (Behaviour b in Live()) Call(b, "OnApplicationQuit", null);
            }
        }

        /// <summary>Destroys every object and starts a fresh scene, time and input (used between tests).</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(go);
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_Awoken.Clear();
            s_Enabled.Clear();
            s_Started.Clear();
            s_DestroyQueue.Clear();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
        }

        /// <summary>Unloads the current scene: every root object not kept by DontDestroyOnLoad is destroyed.</summary>
        internal static void LoadScene()
        {
            // Objects go during the call itself, where Unity swaps scenes only after the current
            // frame.
            foreach (GameObject go in s_GameObjects.Where(g => g.transform.parent == null && !g.m_DontDestroyOnLoad).ToArray()) DestroyNow(go);
        }

        internal static IEnumerable<Behaviour> Live()
        {
            return s_Behaviours.Where(b => b.isActiveAndEnabled && s_Awoken.Contains(b)).ToList();
        }

        internal static IEnumerable<GameObject> LiveGameObjects()
        {
            return s_GameObjects.Where(g => !g.m_Destroyed).ToList();
        }

        internal static IEnumerable<Object> LiveObjects()
        {
            return s_GameObjects.Where(g => !g.m_Destroyed).SelectMany(g => new Object[] { g }.Concat(g.m_Components.Where(c => !c.m_Destroyed))).ToList();
        }

        internal static void Register(GameObject go)
        {
            s_GameObjects.Add(go);
        }

        internal static void ComponentAdded(Component component)
        {
            Behaviour b = component as Behaviour;
            if (b == null) return;
            s_Behaviours.Add(b);
            if (component.gameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(Behaviour b)
        {
            if (s_Awoken.Add(b)) Call(b, "Awake", null);
            if (b.isActiveAndEnabled && s_Enabled.Add(b)) Call(b, "OnEnable", null);
        }

        private static void Sleep(Behaviour b)
        {
            if (s_Enabled.Remove(b)) Call(b, "OnDisable", null);
        }

        internal static void EnabledChanged(Behaviour b, bool wasActiveAndEnabled)
        {
            if (!s_Awoken.Contains(b)) return;
            if (b.isActiveAndEnabled && !wasActiveAndEnabled) Wake(b);
            else if (!b.isActiveAndEnabled && wasActiveAndEnabled) Sleep(b);
        }

        internal static void HierarchyActivationChanged(GameObject go, List<Behaviour> liveBefore)
        {
            foreach (Behaviour b in go.BehavioursInChildren())
            {
                if (b.gameObject.activeInHierarchy && !liveBefore.Contains(b)) Wake(b);
                else if (!b.isActiveAndEnabled && liveBefore.Contains(b)) Sleep(b);
            }
        }

        internal static void ScheduleDestroy(Object obj, float when)
        {
            if (s_DestroyQueue.All(e => !ReferenceEquals(e.Key, obj))) s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_Children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.m_Components.ToArray()) DestroyComponent(c);
                go.m_Destroyed = true;
                if (go.transform.parent != null) go.transform.parent.m_Children.Remove(go.transform);
                s_GameObjects.Remove(go);
                return;
            }
            Component component = obj as Component;
            if (component is Transform)
            {
                DestroyNow(component.gameObject);
                return;
            }
            if (component != null)
            {
                DestroyComponent(component);
                component.gameObject.m_Components.Remove(component);
                return;
            }
            obj.m_Destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                Sleep(b);
                if (s_Awoken.Remove(b)) Call(b, "OnDestroy", null);
                s_Behaviours.Remove(b);
                s_Started.Remove(b);
            }
            c.m_Destroyed = true;
        }

        /// <summary>Copies a GameObject with its children and components, or a component with its GameObject.</summary>
        internal static Object Clone(Object original, Transform parent)
        {
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : original as GameObject;
            if (source == null) return CloneObject(original);
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneHierarchy(source, parent, map);
            foreach (Object o in map.Values) RemapReferences(o, map);
            foreach (Behaviour b in copy.BehavioursInChildren())
            {
                s_Behaviours.Add(b);
                if (b.gameObject.activeInHierarchy) Wake(b);
            }
            return component != null ? map[component] : copy;
        }

        private static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            // With a parent given, the root copy keeps the source's name, while Unity adds
            // "(Clone)" to the root copy either way.
            GameObject copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name);
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.m_ActiveSelf = source.m_ActiveSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform) continue;
                Component cc = (Component)CloneObject(c);
                cc.m_GameObject = copy;
                if (cc is MonoBehaviour) typeof(MonoBehaviour).GetField("m_Coroutines", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cc, new List<Coroutine>());
                copy.m_Components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children.ToArray()) CloneHierarchy(child.gameObject, copy.transform, map);
            return copy;
        }

        private static Object CloneObject(Object original)
        {
            // Copies every field, private and non-serialized ones too, where Unity copies only
            // serialized fields and leaves the others at their initial values.
            Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
            copy.m_InstanceId = new Object().m_InstanceId;
            return copy;
        }

        private static void RemapReferences(Object o, Dictionary<Object, Object> map)
        {
            if (!(o is Component) || o is Transform) return;
            for (Type t = o.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(o, CopyValue(f.GetValue(o), map, 0));
                }
            }
        }

        /// <summary>
        /// A field's value as the copy gets it: a reference into the copied hierarchy points at the copy's object,
        /// and arrays, lists and [Serializable] objects are copied (with their contents), as Unity copies serialized data
        /// (down to a depth of 7, as Unity's serializer goes).
        /// </summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            Object unityObject = value as Object;
            if (!ReferenceEquals(unityObject, null))
            {
                Object mapped;
                return map.TryGetValue(unityObject, out mapped) ? mapped : value;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate || depth > 7) return value;
            Type type = value.GetType();
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in (System.Collections.IList)value) copy.Add(CopyValue(item, map, depth + 1));
                return copy;
            }
            // Dictionaries, hash sets, other System types besides List, and classes without
            // [Serializable] are returned as they are, so the original and the copy share one
            // instance.
            if (!type.IsSerializable || type.Namespace == "System" || (type.Namespace ?? "").StartsWith("System.")) return value;
            object clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(clone, CopyValue(f.GetValue(clone), map, depth + 1));
                }
            }
            return clone;
        }

        /// <summary>Calls the named method of the object (public or not) when it has one; returns its result.</summary>
        internal static object Call(object target, string methodName, object[] args)
        {
            MethodInfo method = FindMethod(target.GetType(), methodName, args == null ? 0 : args.Length);
            if (method == null) return null;
            object result = null;
            Run(() => result = method.Invoke(target, method.GetParameters().Length == 0 ? null : args));
            return result;
        }

        private static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + argCount;
            MethodInfo method;
            if (s_Methods.TryGetValue(key, out method)) return method;
            for (Type t = type; t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && !m.IsGenericMethodDefinition && (m.GetParameters().Length == argCount || (argCount == 1 && m.GetParameters().Length == 0)));
            }
            s_Methods[key] = method;
            return method;
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void SendMessage(IEnumerable<GameObject> targets, string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject go in targets.ToArray())
            {
                foreach (Behaviour b in go.m_Components.OfType<Behaviour>().ToArray())
                {
                    if (FindMethod(b.GetType(), methodName, 1) == null) continue;
                    received = true;
                    Call(b, methodName, new[] { value });
                }
            }
            if (!received && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal static Type FindType(string className)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className, false)).FirstOrDefault(t => t != null);
        }
    }
}
