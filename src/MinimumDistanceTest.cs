/*
 * Draws an editor gizmo line from this object to the closest point on the assigned spline,
 * recalculated on every gizmo draw.
 */
using Runtime.Splines;
using UnityEngine;

[ObfuscatorSkipMonoBehaviour]
public class MinimumDistanceTest : MonoBehaviour
{
    public SplineSetup Spline;

    private void Start()
    {
    }

    private void Update()
    {
    }

    public void OnDrawGizmos()
    {
        if (Spline != null)
        {
            var closestPoint = Spline.FindClosestPointOnSpline(transform.position);
            Gizmos.color = Color.red;
            Gizmos.DrawLine(transform.position, closestPoint);
        }
    }
}
