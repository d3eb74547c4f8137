/*
 * Tracks which Unity objects appear or disappear between two points in time by comparing the live
 * object set against a snapshot. TakeSnapshot stores an optional filter plus each object's
 * instance ID and a readable description; LogNewObjects later traces objects whose IDs are not in
 * the snapshot, and LogRemovedObjects traces snapshot descriptions no longer matched by any live
 * object. Both log methods do nothing until TakeSnapshot has run, and every pass calls GC.Collect
 * before listing objects.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ObjectTracker : State
{
    public delegate bool ObjectFilter(UnityEngine.Object objectToTest);

    private ObjectTracker.ObjectFilter filter;
    private List<int> snapshotIds;
    private List<string> snapshotNames;

    /// <summary>
    /// Lists every loaded UnityEngine.Object and drops those the filter accepts; decrementing i
    /// after RemoveAt keeps the element that shifts into the freed slot from being skipped.
    /// </summary>
    public new List<UnityEngine.Object> RefreshRoot()
    {
        List<UnityEngine.Object> list = new List<UnityEngine.Object>(GameObject.FindObjectsOfType(typeof(UnityEngine.Object)));
        if (this.filter == null)
        {
            return list;
        }
        for (int i = 0; i < list.Count; i++)
        {
            if (this.filter(list[i]))
            {
                list.RemoveAt(i--);
            }
        }
        return list;
    }
    public void LogNewObjects()
    {
        GC.Collect();
        if (this.snapshotIds == null)
        {
            return;
        }
        List<UnityEngine.Object> newObjects = this.RefreshRoot();
        for (int i = 0; i < newObjects.Count; i++)
        {
            // New objects are matched by instance ID, so an object is listed here even if one with
            // the same name existed in the snapshot.
            if (this.snapshotIds.Any(p => p == newObjects[i].GetInstanceID()))
            {
                newObjects.RemoveAt(i--);
            }
        }
        List<string> list = new List<string>(newObjects.Count);
        list.AddRange(newObjects.Select(new Func<UnityEngine.Object, string>(ObjectTracker.DescribeObjectWithId)));
        list.Sort(new Comparison<string>(ObjectTracker.CompareNewNames));
        foreach (string current in list)
        {
            Globals.TraceMessage(current, null);
        }
    }
    public void LogRemovedObjects()
    {
        GC.Collect();
        if (this.snapshotNames == null)
        {
            return;
        }
        List<UnityEngine.Object> list = this.RefreshRoot();
        List<string> list2 = new List<string>(list.Count);
        List<string> list3 = new List<string>(this.snapshotNames);
        list2.AddRange(list.Select(new Func<UnityEngine.Object, string>(this.DescribeObject)));
        list2.Sort(new Comparison<string>(ObjectTracker.CompareCurrentNames));
        // Each live description cancels at most one equal snapshot entry, so duplicates count: if
        // the snapshot had two 'Root|Lamp' entries and one is still live, one 'Root|Lamp' is
        // traced as removed. Because matching is by description, an object replaced by another
        // with the same description is not reported.
        for (int i = 0; i < list2.Count; i++)
        {
            for (int j = 0; j < list3.Count; j++)
            {
                int num = list3.FindIndex(p => p.Equals(list2[i]));
                if (num >= 0)
                {
                    list2.RemoveAt(i--);
                    list3.RemoveAt(num);
                    break;
                }
            }
        }
        using (List<string>.Enumerator enumerator2 = list3.GetEnumerator())
        {
            while (enumerator2.MoveNext())
            {
                string current = enumerator2.Current;
                Globals.TraceMessage(current, null);
            }
        }
    }
    /// <summary>
    /// Remembers all Unity objects in the scene.
    /// </summary>
    /// <param name="newFilter">If set, objects for which <code>newFilter</code> returns true are left out of the snapshot and of later listings.</param>
    public void TakeSnapshot(ObjectTracker.ObjectFilter newFilter = null)
    {
        this.filter = newFilter;
        GC.Collect();
        List<UnityEngine.Object> list = this.RefreshRoot();
        this.snapshotIds = new List<int>(list.Count);
        this.snapshotNames = new List<string>(list.Count);
        foreach (UnityEngine.Object current in list)
        {
            this.snapshotIds.Add(current.GetInstanceID());
            this.snapshotNames.Add(this.DescribeObject(current));
        }
        this.snapshotNames.Sort(new Comparison<string>(ObjectTracker.CompareSnapshotNames));
    }
    /// <summary>
    /// Builds a readable name: a GameObject gets its parent path joined with '|', root first, such
    /// as 'Root|Arm|Hand'; a Component on a GameObject gets its name, type and owner, such as
    /// 'Hand(UnityEngine.Light) on 'Hand''; anything else gets 'name (Type)'.
    /// </summary>
    private string DescribeObject(UnityEngine.Object objectToPaintName)
    {
        string text = objectToPaintName.name;
        GameObject gameObject = objectToPaintName as GameObject;
        if (gameObject)
        {
            for (Transform transform = gameObject.transform.parent; transform; transform = transform.gameObject.transform.parent)
            {
                text = transform.gameObject.name + "|" + text;
            }
        }
        else
        {
            Component component = objectToPaintName as Component;
            if (component && component.gameObject)
            {
                text += string.Concat(new object[] { "(", objectToPaintName.GetType(), ") on '", component.gameObject.name, "'" });
            }
            else
            {
                text = text + " (" + objectToPaintName.GetType() + ")";
            }
        }
        return text;
    }
    /// <summary>
    /// Includes the instance ID so distinct new objects with the same name stay distinguishable in
    /// the log.
    /// </summary>
    private static string DescribeObjectWithId(UnityEngine.Object objectToPaintName)
    {
        return objectToPaintName.name + " (" + objectToPaintName.GetType() + ") ID: " + objectToPaintName.GetInstanceID();
    }
    private static int CompareNewNames(string first, string second)
    {
        return first.CompareTo(second);
    }
    private static int CompareCurrentNames(string first, string second)
    {
        return first.CompareTo(second);
    }
    private static int CompareSnapshotNames(string first, string second)
    {
        return first.CompareTo(second);
    }
}
