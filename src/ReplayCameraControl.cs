/*
 * Places a replay camera by picking one ReplaySegment whose sensor contains the target and letting
 * that segment compute position, rotation and field of view from the track spline. ApplyPose first
 * walks the spline to record, for each segment, the span of spline time its sensor covers, and
 * EvaluateSegment runs it lazily if Start did not. OnTick pushes the evaluated pose, or sets it
 * outright on a segment change, while ApplyInterpolatedPose blends the field of view between
 * ticks. The first field-of-view change also alters particle velocity settings and Track audio
 * doppler, which LateUpdate restores once the camera pauses or loses its target.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using UnityEngine;

[AddComponentMenu("Replay/Replay Camera Control")]
public class ReplayCameraControl : TargetCameraBase
{
	public ReplaySegment.CamType CurrentCamType;

	public GameObject ReplaySegmentRoot;

	public SplineController TrackSpline;

	protected ReplaySegment[] segments;

	protected ReplaySegment currentSegment;

	protected bool segmentsCalculated;

	protected float lastBlend;

	protected Vector3 lastPosition;

	protected float previousFov;

	protected float currentFov;

	private bool particlesAdjusted;

	/// <summary>
	/// These saved values hold the particle settings SetDelta replaced, so LateUpdate can put them
	/// back.
	/// </summary>
	private float savedFallVelocity;

	private float savedCameraVelocityScale;

	protected Camera[] cameras;

	protected float defaultFov;

	/// <summary>
	/// Doppler level of each AudioSource under the Track object, captured before SetDelta set it to
	/// zero.
	/// </summary>
	protected Dictionary<AudioSource, float> dopplerLevels;

	/// <summary>
	/// Set once SetDelta first changes the FOV; while it is true, later changes skip the save step,
	/// so the saved values are not overwritten with already-altered ones.
	/// </summary>
	private bool fovAdjusted;

	protected float segmentBlend;

	private ParticleSystemRenderer particleRenderer;

	private ParticleWrapper particleWrapper;

	private float savedVelocityScale;

	/// <summary>
	/// True after an unpaused LateUpdate with a target, so the restore block runs once per stop
	/// rather than every frame.
	/// </summary>
	protected bool wasRunning;

	protected override void ApplyTime(float deltaTime)
	{
		if (!Target || Pause) return;
		Vector3 vector = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		float fov;
		bool isCut;

		if (EvaluateSegment(Target.position, deltaTime, out vector, out rotation, out fov, out isCut))
		{
			cachedTransform.position = vector;
			cachedTransform.rotation = rotation;
			SetDelta(fov);
		}
	}

	public override void Reset()
	{
		base.Reset();
		Vector3 vector = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		float fov;
		bool isCut;

		if (EvaluateSegment(Target.position, 0f, out vector, out rotation, out fov, out isCut))
		{
			pose.SetPose(new Geometry.Vector3D(vector), new Geometry.DoubleQuaternion(rotation));
			previousFov = fov;
			currentFov = fov;

			if (!Pause)
			{
				cachedTransform.position = vector;
				cachedTransform.rotation = rotation;
				SetDelta(fov);
			}
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();

		if (Pause || Target == null)
		{
			if (wasRunning)
			{
				wasRunning = false;

				if (particleRenderer != null && particlesAdjusted)
				{
					particleRenderer.cameraVelocityScale = savedCameraVelocityScale;
					particleRenderer.velocityScale = savedVelocityScale;

					if (particleWrapper != null)
					{
						particleWrapper.FallVelocity = savedFallVelocity;
					}
				}

				if (dopplerLevels != null)
				{
					for (int i = 0; i < dopplerLevels.Count; i++)
					{
						// ElementAt pairs Keys and Values by position; destroyed sources compare
						// equal to null and are skipped.
						AudioSource key = dopplerLevels.Keys.ElementAt(i);

						if (null == key)
						{
							continue;
						}

						key.dopplerLevel = dopplerLevels.Values.ElementAt(i);
					}

					dopplerLevels.Clear();
				}

				RestoreFov();
				fovAdjusted = false;
			}

			return;
		}

		wasRunning = true;
	}

	public override void Start()
	{
		base.Start();
		cameras = base.GetComponentsInChildren<Camera>();

		if (cameras.Length > 0)
		{
			defaultFov = cameras[0].fieldOfView;
		}

		previousFov = defaultFov;
		currentFov = defaultFov;
		particleRenderer = base.GetComponentInChildren<ParticleSystemRenderer>();
		particleWrapper = base.GetComponentInChildren<ParticleWrapper>();

		if (TrackSpline == null || ReplaySegmentRoot == null)
		{
			return;
		}

		// Segment ranges are computed here only when both spline and root are assigned; otherwise
		// EvaluateSegment tries again on first use.
		if (TrackSpline)
		{
			TrackSpline.Start();
		}

		segmentsCalculated = ApplyPose();
	}

	public override void OnTick(float deltaTime)
	{
		base.OnTick(deltaTime);

		if (sourcePose == null)
		{
			return;
		}

		Vector3 vector = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		float fov;
		bool isCut;

		if (!EvaluateSegment(sourcePose.CurrentPosition().ToVector3(), deltaTime, out vector, out rotation, out fov, out isCut))
		{
			return;
		}

		// A segment change snaps pose and FOV with no blending; staying in the same segment pushes
		// a new sample and keeps the old FOV as the start of the interpolation.
		if (isCut)
		{
			pose.SetPose(new Geometry.Vector3D(vector), new Geometry.DoubleQuaternion(rotation));
			previousFov = fov;
			currentFov = fov;
		}
		else
		{
			pose.PushPose(new Geometry.Vector3D(vector), new Geometry.DoubleQuaternion(rotation));
			previousFov = currentFov;
			currentFov = fov;
		}
	}

	public override void ApplyInterpolatedPose(float t)
	{
		base.ApplyInterpolatedPose(t);

		if (!Target || Pause || isDetached)
		{
			return;
		}

		t = Mathf.Clamp(t, 0f, 1f);
		// E.g. previousFov 40, currentFov 60 and t 0.25 give 45.
		float value = Mathf.Lerp(previousFov, currentFov, t);
		SetDelta(value);
	}

	protected bool ApplyPose()
	{
		if (TrackSpline == null || TrackSpline.SplineInterp == null)
		{
			Globals.ReportError("replay camera: track spline is null", null);
			return false;
		}

		if (ReplaySegmentRoot == null)
		{
			Globals.ReportError("calcintersections: replay camera has no ReplaySegmentRoot", null);
			return false;
		}

		if (segments == null)
		{
			segments = ReplaySegmentRoot.GetComponentsInChildren<ReplaySegment>();

			if (segments == null)
			{
				Globals.ReportError("calcintersections: replay camera has no segments", null);
				return false;
			}
		}

		segmentsCalculated = true;
		// The sampling step is one over the spline's Length; a Length of 200 samples t at 0,
		// 0.005, 0.01 and so on.
		float step = (float)(1.0 / TrackSpline.SplineInterp.Length);
		ReplaySegment[] allSegments = segments;

		for (int i = 0; i < allSegments.Length; i++)
		{
			// Each range starts inverted (start 1, end 0), so the first sample inside a sensor
			// sets both ends; a segment no sample reaches keeps its start above its end.
			allSegments[i].SetRange(1f, 0f);
		}

		for (float t = 0f; t <= 1f; t += step)
		{
		    Vector3 point = TrackSpline.SplineInterp.GetHermiteAtTime(t);

			ReplaySegment[] array = segments.Where(segment => segment.IsPointInSensor(point)).ToArray();

			float start;
			float end;

			foreach (ReplaySegment replaySegment in array)
			{
				replaySegment.GetRange(out start, out end);

				if (t < start)
				{
					start = t;
				}

				if (t > end)
				{
					end = t;
				}

				replaySegment.SetRange(start, end);
			}
		}

		return true;
	}

	protected void UpdateDefaultFov()
	{
		if (cameras.Length > 0)
		{
			defaultFov = cameras[0].fieldOfView;
		}
	}

	protected void RestoreFov()
	{
		if (defaultFov > 0f)
		{
			SetDelta(defaultFov);
		}
	}

	protected void SetDelta(float fov)
	{
		// Returns early when the first camera already has this FOV, so repeated calls with the
		// same value touch nothing; cameras must hold at least one entry.
		if (fov == cameras[0].fieldOfView)
		{
			return;
		}

		if (!fovAdjusted && particleRenderer != null)
		{
			particlesAdjusted = true;

			if (particleWrapper != null)
			{
				savedFallVelocity = particleWrapper.FallVelocity;
				// Fall velocity is raised by half, e.g. 4 becomes 6, and both renderer velocity
				// scales are zeroed.
				particleWrapper.FallVelocity = savedFallVelocity*1.5f;
			}

			savedCameraVelocityScale = particleRenderer.cameraVelocityScale;
			savedVelocityScale = particleRenderer.velocityScale;
			particleRenderer.cameraVelocityScale = 0f;
			particleRenderer.velocityScale = 0f;
			GameObject gameObject = GameObject.Find("Track");

			if (null != gameObject)
			{
				AudioSource[] componentsInChildren = gameObject.GetComponentsInChildren<AudioSource>();
				// Each save step replaces any earlier dictionary with a new one.
				dopplerLevels = new Dictionary<AudioSource, float>(componentsInChildren.Length);

				foreach (AudioSource key in componentsInChildren)
				{
					dopplerLevels.Add(key, key.dopplerLevel);
					key.dopplerLevel = 0f;
				}
			}
		}

		fovAdjusted = true;

		// If Start found no usable FOV, it is read here, before the new value is written, so
		// RestoreFov can return to what cameras[0] had.
		if (defaultFov <= 0f)
		{
			UpdateDefaultFov();
		}

		for (int i = 0; i < cameras.Length; i++)
		{
			cameras[i].fieldOfView = fov;
		}
	}

	private bool EvaluateSegment(Vector3 targetPosition, float deltaTime, out Vector3 position, out Quaternion rotation, out float fov, out bool isCut)
	{
		position = Vector3.zero;
		rotation = Quaternion.identity;
		isCut = true;
		// These defaults are what callers see when false is returned.
		fov = 60f;

		if (!segmentsCalculated)
		{
			segmentsCalculated = ApplyPose();

			if (!segmentsCalculated)
			{
				return false;
			}
		}

		ReplaySegment best = null;
		// Starting at -100 means a segment with a priority of -100 or lower can win only as the
		// current segment or as the fallback.
		int bestPriority = -100;

		// The current segment is kept only while its sensor still holds the target and its type
		// matches CurrentCamType; another matching segment needs a strictly higher Priority to
		// replace it, so equal-priority overlaps do not cause switching.
		if (currentSegment != null && currentSegment.IsPointInSensor(targetPosition) && CurrentCamType == currentSegment.CameraType)
		{
			best = currentSegment;
			bestPriority = currentSegment.Priority;
		}

		ReplaySegment fallback = null;
		ReplaySegment[] components = segments;

		foreach (ReplaySegment segment in components)
		{
			if (segment.IsPointInSensor(targetPosition))
			{
				if (segment.CameraType == CurrentCamType)
				{
					if (segment.Priority > bestPriority)
					{
						best = segment;
						bestPriority = segment.Priority;
					}
				}
				else
				{
					// A segment of another camera type becomes the fallback; the last one in array
					// order wins, and it is used only if no segment of the current type contains
					// the target.
					fallback = segment;
				}
			}
		}

		if (best == null)
		{
			best = fallback;
		}

		if (best != null)
		{
			Vector3 closest;
			// part is the spline parameter nearest the target; closest is not used.
			float part = TrackSpline.SplineInterp.GetClosestPoint(targetPosition, out closest);
			// isCut is also true on the first evaluation, when currentSegment is still null.
			isCut = (best != currentSegment);
			best.EvaluateCamera(part, TrackSpline.SplineInterp, targetPosition, out position, out rotation, out fov);
			currentSegment = best;
			return true;
		}

		return false;
	}
}
