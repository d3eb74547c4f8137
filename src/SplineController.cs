/*
 * Builds a SplineInterpolator from this object's child transforms, timing each node by its share
 * of the total path length. Update advances Progress by Speed and moves ControlledObject along the
 * curve. SetupSplineInterpolator must run before interpolation; Start, GetProgress and the private
 * StartInterpolation each call it. In the editor the curve is rebuilt and drawn as line segments.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(SplineInterpolator))]
[AddComponentMenu("Spline/Spline Controller")]
public class SplineController : SplineControllerBase {
 private SplineInterpolator mSplineInterpolator;

 public SplineInterpolator SplineInterp {
  get { return mSplineInterpolator; }
  private set { mSplineInterpolator = value; }
 }

 public void GetProgress() {
  SplineInterp = GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
  Nodes = CollectNodes();
  if(Nodes.Length > 0) {
   this.SetupSplineInterpolator(SplineInterp, Nodes);
   SplineInterp.StartInterpolation(null, true, SplineInterpolator.EWrapMode.ONCE);
  }
 }

 public void OnDrawGizmos() {
  if(HideControlPoints) return;

  SplineInterpolator si = GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;

  if(si == null)
   return;

  // Nodes are collected again when the child count changes, and nothing is drawn with fewer than
  // two nodes.
  if(Nodes == null || Nodes.Length != gameObject.transform.childCount) ChangedChildsInEditor = true;

  if(ChangedChildsInEditor) {
   ChangedChildsInEditor = false;
   Nodes = CollectNodes();
  }

  if(Nodes == null || Nodes.Length < 2)
   return;

  if(!Application.isPlaying) {
   this.SetupSplineInterpolator(si, Nodes);
   si.StartInterpolation(null, false, WrapMode);
  }

  Vector3 current = Nodes[0].position;
  for(int i = 1; i <= DrawSteps; i++) {
   float t = (float)i / (float)DrawSteps;

   Vector3 next = si.GetHermiteAtTime(t);

   // The line's red value grows with step length, showing where each step covers the most ground.
   float distFactor = (next - current).magnitude * 2;

   Gizmos.color = new Color(distFactor, 0, 0, 1);
   Gizmos.DrawLine(current, next);
   current = next;
  }
 }

 public void Start() {
  SplineInterp = GetComponent(typeof(SplineInterpolator)) as SplineInterpolator;
  Nodes = CollectNodes();

  if(Nodes.Length > 0) {
   this.SetupSplineInterpolator(SplineInterp, Nodes);
   SplineInterp.StartInterpolation(null, true, SplineInterpolator.EWrapMode.ONCE);
  }

  // With AutoStart, the interpolator is rebuilt again using the configured WrapMode instead of
  // ONCE.
  if(AutoStart && SplineInterp != null) {
   SplineInterp.StartInterpolation();
   StartInterpolation();
  }

  Progress = 0.0d;
 }

 public void Update() {
  if(HideControlPoints) {
   for(int i = 0; i < gameObject.transform.childCount; i++)
    gameObject.transform.GetChild(i).gameObject.SetActive(false);

   HideControlPoints = false;
  }

  Progress += Time.deltaTime * Speed;

  if(ControlledObject != null) {
   Vector3 position = ControlledObject.transform.position;
   Quaternion rotation = ControlledObject.transform.rotation;

   float timeResult = (float)Progress;

   // Interpolate takes the time by reference, and the value it returns is kept as the new
   // Progress.
   SplineInterp.Interpolate(ref timeResult, ref position, ref rotation);

   Progress = timeResult;
   ControlledObject.transform.position = position;
   ControlledObject.transform.rotation = rotation;
  }
 }

 private void StartInterpolation() {
  if(Nodes.Length > 0) {
   this.SetupSplineInterpolator(SplineInterp, Nodes);
   SplineInterp.StartInterpolation(null, true, WrapMode);
  }
 }

 private void SetupSplineInterpolator(SplineInterpolator interpolator, Transform[] nodes) {
  Progress = 0.0;

  interpolator.Reset();

  // factor is used only when AutoClose is set, where it equals 1 / node count.
  var factor = !AutoClose ? 1f / (nodes.Length - 1) : 1f / nodes.Length;

  int i;

  float length = 0.0f;
  for(int nIter = 1; nIter < nodes.Length; nIter++)
   length += (nodes[nIter].position - nodes[nIter - 1].position).magnitude;

  if(AutoClose)
   length += (nodes[nodes.Length - 1].position - nodes[0].position).magnitude;

  float sum = 0.0f; //sum over time, we need it to normalize the time value!
  for(i = 0; i < nodes.Length; i++) {
   if(i > 0)
    sum += (nodes[i].position - nodes[i - 1].position).magnitude;
   // Times grow with path length. Nodes at 0, 3 and 7 along a line get times 0, 3/7 and 1. With
   // AutoClose, the closing segment adds 7 to the length, giving 0, 3/14 and 0.5.
   float time = sum / length;

   if(OrientationMode == EOrientationMode.NODE) {
    interpolator.AddPoint(nodes[i].position, nodes[i].rotation, time, new Vector2(0f, 1f));
   } else if(OrientationMode == EOrientationMode.TANGENT) {

    // Each node faces the next one using its own up vector. The last node faces the first when the
    // spline is closed, and otherwise keeps its own rotation.
    Quaternion quat;
    if(i != (nodes.Length - 1)) {
     quat = Quaternion.LookRotation(nodes[i + 1].position - nodes[i].position, nodes[i].up);
    } else {
     if(AutoClose) //last one?take first child rotation then!
      quat = Quaternion.LookRotation(nodes[0].position - nodes[i].position,
       nodes[i].up); //slightly hacky, but since i is the last node, we need to look at the root
     else
      quat = nodes[i].rotation;
    }
    interpolator.AddPoint(nodes[i].position, quat, time, new Vector2(0f, 1f));
   }
  }

  if(AutoClose)
   interpolator.AddDummy(i * factor);
 }
}
