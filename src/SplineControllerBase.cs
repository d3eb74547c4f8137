/*
 * Holds the settings of a spline controller and its progress value. It gathers the child
 * transforms as nodes, ordered by the number at the end of their names. Reset clears the progress
 * and resets any SplineInterpolatorBase on the same object.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class SplineControllerBase : MonoBehaviour
{
    public GameObject ControlledObject;
    public double Speed = 1;
    public bool AutoStart = true;
    public bool AutoClose = true;
    public bool HideControlPoints = true;

    public enum EOrientationMode
    {
        NODE,
        TANGENT
    }

    public EOrientationMode OrientationMode;

    public int DrawSteps = 100;

    public SplineInterpolatorBase.EWrapMode WrapMode;

    public bool ChangedChildsInEditor;

    protected double Progress;

    protected int CompareNames(string first, string second)
    {
        // Compares the trailing digits, e.g. Node2 against Node10 gives -8. If either name has no
        // trailing digits, the two count as equal. A digit run too long for int makes int.Parse
        // throw.
        var rgx = Regex.Match(first, @"\d+$");
        var rgx2 = Regex.Match(second, @"\d+$");

        if (rgx.Success && rgx2.Success)
            return int.Parse(rgx.Value) - int.Parse(rgx2.Value);
        return 0;
    }

    public double GetProgress()
    {
        return Progress;
    }

    protected Transform[] CollectNodes()
    {
        // Includes this object's own transform and active descendants only, so the root is removed
        // next.
        var arrNodes = new List<Component>(GetComponentsInChildren(typeof(Transform)));
        var nodes = arrNodes.ConvertAll(e => (Transform)e);
        nodes.Remove(transform);
        // List.Sort is not stable, so names without numbers keep no fixed order.
        nodes.Sort((first, second) => CompareNames(first.name, second.name));
        return nodes.ToArray();
    }

    public void Reset()
    {
        var movementController = GetComponent(typeof(SplineInterpolatorBase)) as SplineInterpolatorBase;
        Progress = 0;
        if (movementController != null)
            movementController.Reset();
    }

    protected Transform[] Nodes;
}
