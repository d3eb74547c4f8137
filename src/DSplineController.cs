/*
 * Moves ControlledObject along a spline laid through the node transforms returned by CollectNodes.
 * Start calls InitializeSpline, which takes the DSplineInterpolator on the same object, collects
 * Nodes and initializes the interpolator. It then goes through SetupSpline and
 * SetupSplineInterpolator, which reset the interpolator, add one key point per node and start
 * interpolation. Advance then pushes Progress forward and evaluates the interpolator there, so
 * InitializeSpline has to run first. OnDrawGizmos repeats the setup by itself in the editor to
 * preview the curve.
 */
using System;
using UnityEngine;

[AddComponentMenu("Spline/DSpline Controller")]
[RequireComponent(typeof(DSplineInterpolator))]
public class DSplineController : SplineControllerBase
{
    private DSplineInterpolator splineInterp;

    public DSplineInterpolator SplineInterp
    {
        get
        {
            return this.splineInterp;
        }
        private set
        {
            this.splineInterp = value;
        }
    }

    /// <summary>
    /// Editor preview that draws the curve as DrawSteps line segments. Nodes are rebuilt whenever
    /// their count no longer matches the child count. Outside play mode the interpolator is set up
    /// again on every draw, so moving a child transform shows at once. Nothing is drawn with fewer
    /// than two nodes.
    /// </summary>
    public void OnDrawGizmos()
    {
        if (this.HideControlPoints)
        {
            return;
        }
        DSplineInterpolator component = base.GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator;
        if (component == null)
        {
            return;
        }
        if (this.Nodes == null || this.Nodes.Length != base.transform.childCount)
        {
            this.ChangedChildsInEditor = true;
        }
        if (this.ChangedChildsInEditor)
        {
            this.ChangedChildsInEditor = false;
            this.Nodes = this.CollectNodes();
        }
        if (this.Nodes == null || this.Nodes.Length < 2)
        {
            return;
        }
        if (!Application.isPlaying)
        {
            this.SetupSplineInterpolator(component, this.Nodes);
            component.StartInterpolation(null, false, this.WrapMode);
        }
        Vector3 previous = this.Nodes[0].position;
        for (int i = 1; i <= this.DrawSteps; i++)
        {
            double t = i / this.DrawSteps;
            Vector3 current = component.GetPositionAt(t).ToVector3();
            // The red channel is twice the segment's length, so longer steps draw brighter.
            float intensity = (current - previous).magnitude * 2f;
            Gizmos.color = new Color(intensity, 0f, 0f, 1f);
            Gizmos.DrawLine(previous, current);
            previous = current;
        }
    }

    public void Start()
    {
        this.InitializeSpline(0.0);
    }

    public void InitializeSpline(double progress)
    {
        this.SplineInterp = (base.GetComponent(typeof(DSplineInterpolator)) as DSplineInterpolator);
        this.Nodes = this.CollectNodes();
        if (this.SplineInterp != null)
        {
            this.SplineInterp.Initialize();
            this.SetupSpline();
        }
        // SetupSplineInterpolator resets Progress to 0, so the requested progress has to be
        // assigned after setup.
        this.Progress = progress;
    }

    /// <summary>
    /// When HideControlPoints is set, every child control point is deactivated once and the flag is
    /// cleared. Until then, OnDrawGizmos draws nothing.
    /// </summary>
    public void Update()
    {
        if (this.HideControlPoints)
        {
            for (int i = 0; i < base.gameObject.transform.childCount; i++)
            {
                base.gameObject.transform.GetChild(i).gameObject.SetActive(false);
            }
            this.HideControlPoints = false;
        }
    }

    /// <summary>
    /// Progress grows by deltaTime × Speed and is capped at 1.0, with no lower bound. The object's
    /// current position and rotation are passed by ref, and Evaluate's results are written back to
    /// its transform. SplineInterp must already be set by InitializeSpline.
    /// </summary>
    public void Advance(float deltaTime)
    {
        this.Progress += (double)(deltaTime * this.Speed);
        if (this.Progress > 1.0)
        {
            this.Progress = 1.0;
        }
        if (this.ControlledObject != null)
        {
            Geometry.Vector3D position = new Geometry.Vector3D(this.ControlledObject.transform.position);
            Geometry.DoubleQuaternion rotation = new Geometry.DoubleQuaternion(this.ControlledObject.transform.rotation);
            this.SplineInterp.Evaluate(this.Progress, ref position, ref rotation);
            this.ControlledObject.transform.position = position.ToVector3();
            this.ControlledObject.transform.rotation = rotation.ToQuaternion();
        }
    }

    private void SetupSpline()
    {
        // An empty node array skips setup and leaves the interpolator as Initialize left it.
        if (this.Nodes.Length > 0)
        {
            this.SetupSplineInterpolator(this.SplineInterp, this.Nodes);
            this.SplineInterp.StartInterpolation(null, true, this.WrapMode);
        }
    }

    /// <summary>
    /// Each node becomes a key point whose time is its cumulative chord length divided by the
    /// total, so time is spaced by distance. Example: nodes on a line at 0, 2 and 4 give times 0,
    /// 0.5 and 1. With AutoClose, the closing edge of length 4 joins the total, giving 0, 0.25 and
    /// 0.5, and CloseSpline receives step × node count = 1/3 × 3 = 1.0.
    /// </summary>
    private void SetupSplineInterpolator(DSplineInterpolator interpolator, Transform[] nodes)
    {
        this.Progress = 0.0;
        interpolator.Reset();
        double step = this.AutoClose ? (1.0 / nodes.Length) : (1.0 / (nodes.Length - 1));
        double totalLength = 0.0;
        for (int i = 1; i < nodes.Length; i++)
        {
            totalLength += (double)(nodes[i].position - nodes[i - 1].position).magnitude;
        }
        if (this.AutoClose)
        {
            totalLength += (double)(nodes[nodes.Length - 1].position - nodes[0].position).magnitude;
        }
        double distance = 0.0;
        int j;
        for (j = 0; j < nodes.Length; j++)
        {
            if (j > 0)
            {
                distance += (double)(nodes[j].position - nodes[j - 1].position).magnitude;
            }
            double time = distance / totalLength;
            // NODE uses each node's own rotation. TANGENT faces the next node, using the node's up
            // vector. For the last node it faces node 0 when AutoClose is set, and otherwise
            // points away from the previous node.
            if (this.OrientationMode == SplineControllerBase.EOrientationMode.NODE)
            {
                interpolator.AddPoint(new Geometry.Vector3D(nodes[j].position), new Geometry.DoubleQuaternion(nodes[j].rotation), time, new Geometry.Vector2d(0.0, 1.0));
            }
            else if (this.OrientationMode == SplineControllerBase.EOrientationMode.TANGENT)
            {
                Quaternion rotation;
                if (j != nodes.Length - 1)
                {
                    rotation = Quaternion.LookRotation(nodes[j + 1].position - nodes[j].position, nodes[j].up);
                }
                else if (this.AutoClose)
                {
                    rotation = Quaternion.LookRotation(nodes[0].position - nodes[j].position, nodes[j].up);
                }
                else if (j == nodes.Length - 1)
                {
                    rotation = Quaternion.LookRotation(nodes[j].position - nodes[j - 1].position, nodes[j].up);
                }
                else
                {
                    rotation = nodes[j].rotation;
                }
                interpolator.AddPoint(new Geometry.Vector3D(nodes[j].position), new Geometry.DoubleQuaternion(rotation), time, new Geometry.Vector2d(0.0, 1.0));
            }
        }
        if (this.AutoClose)
        {
            interpolator.CloseSpline(step * (double)j);
        }
    }
}
