using System;
using Core;
using UnityEngine;

[AddComponentMenu("Replay/Replay Segment")]
public class ReplaySegment : UnityEngine.MonoBehaviour {
 public enum CamType {
  REPLAY = 0, //cameratype zum replay anschauen
  CRASH = 1, //cameratype bei crash verwenden
  SPECIAL = 2, //für extralocations wie luft oder so
 }

 public enum MoveType {
  STATIC,
  STATICFOLLOW,
  SPLINEFOLLOW
 }

 public GameObject CameraNode;
 public CamType CameraType;
 public Vector3 Center;
 public MoveType MovementType;
 public Vector2 OffsetEnd;
 public Vector2 OffsetStart;
 public int Priority = 10;
 public Quaternion Rotation = new Quaternion();
 public GameObject SensorBoxNode;
 public Vector3 Size;
 public float FovEnd = 60f;
 public float FovStart = 60f;
 protected Transform CameraTransform;
 protected SplineController MoveSpline;
 protected float rangeMax = 0f;
 protected float rangeMin = 0f;

 public void Awake() {
  InitProperties();
  MoveSpline = GetComponentInChildren(typeof(SplineController)) as SplineController;
  // InitProperties runs first so that CameraNode exists before its transform is read.
  CameraTransform = CameraNode.transform;
 }

 /**
    * calculates the position and rotation at the given time
    *
    * time:			time in replay
    * mainObject:		mainobject in replay
    * interpolPosition:		interpolated position result
    * interpolRotation:		interpolated rotation result
    **/
 public void EvaluateCamera(float time, SplineInterpolator spline, Vector3 position, out Vector3 interpolPosition, out Quaternion interpolRotation, out float fov) {
  interpolPosition = Vector3.zero;
  interpolRotation = Quaternion.identity;

  // Mathf.Clamp passes NaN through, so NaN would spread into the fov and the offsets.
  if(Single.IsNaN(time))
   time = 0f;

  // Time is mapped to 0..1 within this segment's range: range 2..6 with time 3 gives 0.25. An
  // empty range leaves the blend at 0 instead of dividing by zero.
  float clampedTime = Mathf.Clamp(time, rangeMin, rangeMax);

  float timeBlend = 0.0f;

  if(rangeMin != rangeMax)
   timeBlend = (clampedTime - rangeMin) / (rangeMax - rangeMin);

  timeBlend = Mathf.Clamp(timeBlend, 0.0f, 1.0f);

  fov = FovStart + (FovEnd - FovStart) * timeBlend;
  // Offsets are fractions of half the fov: fov 60 with offset.x 1 gives 30 degrees of yaw.
  Vector2 offset = (OffsetStart + (OffsetEnd - OffsetStart) * timeBlend) * fov * 0.5f;

  switch(MovementType) {
   case MoveType.STATIC:
   case MoveType.STATICFOLLOW:
    if(CameraTransform == null) {
     Globals.ReportError("camTransform is null", null);
     // Returns with zero position and identity rotation, but the fov is already set.
     return;
    }
    interpolPosition = CameraTransform.position;
    Quaternion targetrot = Quaternion.LookRotation(position - interpolPosition);

    // The offset is applied after the look rotation, so it turns the camera in its own frame: y is
    // pitch and x is yaw.
    Quaternion offsetrot = Quaternion.Euler(offset.y, offset.x, 0);

    interpolRotation = targetrot * offsetrot;
    break;
   case MoveType.SPLINEFOLLOW:
    if(MoveSpline != null) {
     // The spline is sampled by the segment blend, not by replay time, so the full path is covered
     // over the segment's range.
     interpolPosition = MoveSpline.SplineInterp.GetHermiteAtTime(timeBlend);

     //rotation tracks object forward, and y axis is up
     Quaternion targetrot2 = Quaternion.LookRotation(position - interpolPosition);

     //apply offsets
     Quaternion offsetrot2 = Quaternion.Euler(offset.y, offset.x, 0);

     interpolRotation = targetrot2 * offsetrot2;
    } else {
     Globals.ReportError("movespline is null", null);
    }
    break;
   default:
    throw new ArgumentOutOfRangeException();
  }
 }

 /**
   * Center of the segments sensorbox. If Node SensorBoxNode is set, this is used instead
   */
 public Vector3 GetSensorCenter() {
  if(SensorBoxNode != null)
   return SensorBoxNode.transform.position;

  return Center;
 }

 /**
   * Size of the segments sensorbox. If Node SensorBoxNode is set, this is used instead
   */
 public Vector3 GetSensorSize() {
  if(SensorBoxNode != null)
   return SensorBoxNode.transform.localScale;

  return Size;
 }

 public void GetRange(out float start, out float end) {
  start = rangeMin;
  end = rangeMax;
 }

 /**
   * Checks if given position is in the segments sensorbox
   */
 public bool IsPointInSensor(Vector3 pos) {
  // Only the box node is used here, never Center or Size. The node must exist, which Awake ensures
  // through InitProperties.
  Vector3 center = SensorBoxNode.transform.position;
  Vector3 size = SensorBoxNode.transform.localScale * 0.5f;

  // The columns of a rotation-only matrix are the box axes in world space. Projecting onto each
  // axis and comparing with the half scale gives an oriented box test.
  Matrix4x4
   matrix = Matrix4x4.TRS(Vector3.zero, SensorBoxNode.transform.rotation,
    Vector3.one);

  Vector3 relativeToOBB = pos - center;

  for(int i = 0; i < 3; i++) {
   Vector3 rowvec = matrix.GetColumn(i);
   if(Mathf.Abs(Vector3.Dot(rowvec, relativeToOBB)) > size[i])
    return false;
  }
  return true;
 }

 public bool IsObjectInSensor(GameObject obj) {
  return IsPointInSensor(obj.transform.position);
 }

 public void OnDrawGizmos() {
  // Runs in the editor as well, so it can create and rename child objects outside play mode.
  InitProperties();

  Transform parent = transform.parent;
  if(parent != null) {
   ReplayCamera replayScript = parent.GetComponent<ReplayCamera>();
   if(replayScript != null)
    if(!replayScript.ShowSegments)
     return;
  }

  {
   Gizmos.color = new Color(0, 0.7f, 0, 0.4f);
   Matrix4x4 rotationMatrix = Matrix4x4.TRS(SensorBoxNode.transform.position, SensorBoxNode.transform.rotation, Vector3.one);

   Gizmos.matrix = rotationMatrix;
   Gizmos.DrawCube(new Vector3(0, 0, 0), SensorBoxNode.transform.localScale);
   Gizmos.matrix = Matrix4x4.identity;
  }
  Gizmos.color = new Color(0.8f, 0, 0, 0.4f);
  // This includes the segment's own transform.
  foreach(Transform cp in GetComponentsInChildren<Transform>()) {
   Gizmos.DrawSphere(cp.position, 0.7f);
   Gizmos.DrawRay(cp.position, cp.forward);
  }
 }

 protected void SetCameraFov(GameObject cam, float fov) {
  Camera[] cameras = cam.GetComponentsInChildren<Camera>();
  foreach(Camera camera in cameras) {
   camera.fieldOfView = fov;
  }
 }

 /**
   * Calculates the segments position out given a mainobject & timestamp
   */
 public void ApplyCamera(GameObject cam, float time, SplineInterpolator spline, Vector3 position) {
  Vector3 interpolPosition;
  Quaternion interpolRotation;
  float interpolFov;

  EvaluateCamera(time, spline, position, out interpolPosition, out interpolRotation, out interpolFov);

  SetCameraFov(cam, interpolFov);

  cam.transform.position = interpolPosition;
  cam.transform.rotation = interpolRotation;
 }

 public void SetRange(float startTime, float endTime) {
  rangeMin = startTime;
  rangeMax = endTime;
 }

 // Use this for initialization
 public void Start() { }

 private void InitProperties() {
  // Once both nodes are assigned, nothing is searched or created again.
  if(SensorBoxNode != null && CameraNode != null)
   return;

  // Children are matched by the names "<name>_box" and "<name>_cam".
  string boxname = name + "_box";
  string camname = name + "_cam";

  bool foundSensorBox = false;
  bool foundCamera = false;

  for(int i = 0; i < transform.childCount; i++) {
   GameObject child = transform.GetChild(i).gameObject;
   if(child.name.Equals(boxname)) {
    foundSensorBox = true;
    SensorBoxNode = child;
   }

   if(child.name.Equals(camname)) {
    foundCamera = true;
    CameraNode = child;
   }
  }

  if(!foundCamera) {
   //okay, there is no camera specified, so check, if some random children exists, which are probably the camera node!
   if(transform.childCount == 1 && !foundSensorBox) {
    //only 1 child, thats probably the camera
    CameraNode = transform.GetChild(0).gameObject;
    CameraNode.name = camname;
   } else //no usable camera child! create a new one
   {
    CameraNode = new GameObject(camname);
    CameraNode.transform.parent = transform;
   }

   // CameraTransform is set here only for a camera that was adopted or created; Awake sets it in
   // every case.
   CameraTransform = CameraNode.transform;
  }

  if(!foundSensorBox) {
   SensorBoxNode = new GameObject(boxname);
   SensorBoxNode.transform.parent = transform;

   // Moves the old Center/Size into the new box node. Afterwards the GetSensor fallbacks would
   // return zero and one.
   if(Center.magnitude > 0) {
    SensorBoxNode.transform.position = Center;
    SensorBoxNode.transform.localScale = Size;

    //reset center/size to zero to make sure they are not used anymore
    Center = Vector3.zero;
    Size = Vector3.one;
   }
  }
 }
}
