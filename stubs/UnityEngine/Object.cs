// Stand-in for the Unity engine: UnityEngine.Object, the base of everything the engine owns.
// A destroyed object compares equal to null, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int s_NextInstanceId;
        internal int m_InstanceId = ++s_NextInstanceId;
        internal bool m_Destroyed;

        public string name { get; set; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object)) return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.m_Destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            FrameLoop.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            FrameLoop.DestroyNow(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            // The flag is ignored in this stub; Unity refuses to destroy an asset unless
            // allowDestroyingAssets is true.
            DestroyImmediate(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
            // This stub marks the root of the hierarchy even when given a child; Unity applies
            // DontDestroyOnLoad only to a root GameObject (or a component on one), and for a child
            // it warns and does nothing.
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        /// <summary>The live objects of the type, in an array of that type (as Unity gives it, so "as T[]" works).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            Object[] found = FrameLoop.LiveObjects().Where(o => type.IsInstanceOfType(o) && (!(o is Component) || ((Component)o).gameObject.activeInHierarchy)).ToArray();
            if (!typeof(Object).IsAssignableFrom(type)) return found;
            Array typed = Array.CreateInstance(type, found.Length);
            Array.Copy(found, typed, found.Length);
            return (Object[])typed;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        public static Object Instantiate(Object original)
        {
            return FrameLoop.Clone(original, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = FrameLoop.Clone(original, null);
            Transform t = copy is GameObject ? ((GameObject)copy).transform : copy is Component ? ((Component)copy).transform : null;
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }
            return copy;
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return FrameLoop.Clone(original, parent);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }
}
