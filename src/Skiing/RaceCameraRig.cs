/*
 * Manages the set of race cameras found on one root object: it sorts them into follow,
 * first-person, internal and extra cameras, and keeps options for each in a list in the same
 * order. At any time one camera is the selected _customCam. While the skier is crashing and the
 * selected camera's options do not handle crashes, _internalCam is the one that runs instead.
 * Pausing, switching, retargeting and the per-frame UpdateSkierState all move the pause state
 * between these two cameras and hide or show the skier's body for first-person view. UpdateCameras
 * and UpdateSkierState expect SetTarget to have been given a player.
 */
using System.Collections.Generic;
using System.Linq;
using Geometry;
using UnityEngine;

namespace Skiing
{
	public class RaceCameraRig
	{
		public RaceCameraRig(GameObject root)
		{
			_hasReset = false;
			_pause = true;
			MyRoot = root.transform;
			_trigger = root.gameObject.AddComponent<RaceCamerasTrigger>();
			_trigger.Target = this;
			var list = MyRoot.GetComponents<TargetCameraBase>().ToList();
			TargetCameraBase targetCameraBase = null;
			// i only advances when a component is kept, because each classified camera is removed
			// from the list in place; if several of one kind exist, the last one wins.
			var i = 0;
			while (i < list.Count)
			{
				var targetCameraBase2 = list[i];
				if (targetCameraBase2 is FirstPersonCam)
				{
					_firstPersonCam = targetCameraBase2 as FirstPersonCam;
					list.RemoveAt(i);
				}
				else if (targetCameraBase2 is SmoothFollowGame || targetCameraBase2 is SmoothFollowGameDesktop)
				{
					_smoothFollowGame = targetCameraBase2;
					if (targetCameraBase2 is SmoothFollowGameDesktop)
					{
						(targetCameraBase2 as SmoothFollowGameDesktop).StartTransition();
					}
					list.RemoveAt(i);
				}
				else if (targetCameraBase2 is SmoothLookAtGame)
				{
					targetCameraBase = targetCameraBase2 as SmoothLookAtGame;
					list.RemoveAt(i);
				}
				else if (targetCameraBase2 is ReplayCameraControl)
				{
					var replayCameraControl = targetCameraBase2 as ReplayCameraControl;
					// A replay control without a spline or segment root is dropped entirely, and
					// SmoothLookAtGame then serves as the internal camera.
					if (replayCameraControl.TrackSpline != null && replayCameraControl.ReplaySegmentRoot != null)
					{
						replayCameraControl.CurrentCamType = ReplaySegment.CamType.REPLAY;
						_internalCam = replayCameraControl;
					}
					list.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
			if (_internalCam == null && targetCameraBase != null)
			{
				_internalCam = targetCameraBase;
			}
			// The order of adding fixes indices in both lists: follow camera, then first person,
			// then internal, then the remaining extras.
			if (_smoothFollowGame != null)
			{
				_allCams.Add(_smoothFollowGame);
				_camOptions.Add(new CameraOptions
				{
					Type = CameraType.CAM_THIRD_PERSON
				});
			}
			if (_firstPersonCam != null)
			{
				_allCams.Add(_firstPersonCam);
				_camOptions.Add(new CameraOptions
				{
					IsFirstPerson = true,
					Type = CameraType.CAM_FIRST_PERSON
				});
			}
			if (_internalCam != null)
			{
				_allCams.Add(_internalCam);
				if (_internalCam is SmoothLookAtGame)
				{
					// IsInternalCam entries are never reached by SwitchToNextCamera.
					_camOptions.Add(new CameraOptions
					{
						IsInternalCam = true
					});
				}
				else
				{
					_camOptions.Add(new CameraOptions
					{
						IsReplayCam = true,
						HandlesCrashes = true,
						Type = CameraType.CAM_REPLAY
					});
				}
			}
			foreach (var targetCameraBase3 in list)
			{
				_allCams.Add(targetCameraBase3);
				// CameraOptions is a struct, so the copy is set up and then assigned back as a
				// value.
				var cameraOptions = new CameraOptions();
				var cameraOptions2 = cameraOptions;
				cameraOptions2.HandlesCrashes = true;
				cameraOptions2.IsReplayCam = true;
				cameraOptions = cameraOptions2;
				// Extras that are neither debug nor helicopter keep the default type CAM_GENERIC.
				if (targetCameraBase3 is DebugReplayCam)
				{
					cameraOptions.Type = CameraType.CAM_DEBUG;
				}
				else if (targetCameraBase3 is HelicopterCam)
				{
					cameraOptions.Type = CameraType.CAM_HELICOPTER;
				}
				_camOptions.Add(cameraOptions);
			}
			foreach (var targetCameraBase4 in _allCams)
			{
				targetCameraBase4.Pause = true;
			}
			// Every camera starts paused and the first one takes _pause, which is true at
			// construction; this assumes at least one camera was found, or the index throws.
			_camIdx = 0;
			_allCams[_camIdx].Pause = _pause;
			_customCam = _allCams[_camIdx];
			var cameraOptions3 = _camOptions[_camIdx];
			IsFirstPersonView = cameraOptions3.IsFirstPerson;
		}

		public void SetStartTransform(Transform startTransform)
		{
			if (_smoothFollowGame is SmoothFollowGameDesktop)
			{
				var smoothFollowGameDesktop = _smoothFollowGame as SmoothFollowGameDesktop;
				smoothFollowGameDesktop.FixedStartCamTransform = startTransform;
			}
		}

		public bool IsPaused()
		{
			return _pause;
		}

		public void SetPaused(bool paused)
		{
			_pause = paused;
			// During a crash with a camera that does not handle crashes, the internal camera is
			// the one running, so it receives the pause state instead.
			if (IsCrashCam() && !_camOptions[_camIdx].HandlesCrashes)
			{
				_internalCam.Pause = _pause;
				return;
			}
			_customCam.Pause = _pause;
		}

		public CameraOptions GetActiveOptions()
		{
			return _camOptions[_camIdx];
		}

		public void DestroyTrigger()
		{
			Object.Destroy(_trigger);
		}

		public void LateUpdate()
		{
			// Set by UpdateSkierState during a replay, where the ragdoll reset can undo the body
			// hiding; this reapplies first-person hiding one LateUpdate later.
			if (_replaySet)
			{
				_replaySet = false;
				if (IsFirstPersonView)
				{
					SetFirstPersonVisibility(_player, true);
				}
			}
		}

		public void RecenterFollowCam()
		{
			if (_smoothFollowGame is SmoothFollowGameDesktop)
			{
				(_smoothFollowGame as SmoothFollowGameDesktop).StartTransition();
			}
		}

		public void SetTarget(SkierPhysics player)
		{
			// Moves the first-person body hiding from the old skier to the new one.
			if (_player != null && _player != player && IsFirstPersonView)
			{
				SetFirstPersonVisibility(_player, false);
				SetFirstPersonVisibility(player, true);
			}
			// Taken before _player changes, so a switch from a crashing skier to a non-crashing
			// one can be detected below.
			var wasCrashing = _player != null && IsCrashCam();
			_player = player;
			if (player != null)
			{
				_characterStatus = player.GetStatus();
				using (var enumerator = _allCams.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						var targetCameraBase = enumerator.Current;
						targetCameraBase.Target = player.CamTarget;
						targetCameraBase.TargetDirection = player.GetBoardForward().ToVector3();
						targetCameraBase.TargetVelocity = Vector3.zero;
					}
				}
				// Replay cameras get no source while the new skier is crashing.
				SetReplaySource(IsCrashCam() ? null : player.LeftTrailPath);
				if (_smoothFollowGame != null)
				{
					// The desktop follow camera uses the right trail and the other follow camera
					// uses the left.
					if (_smoothFollowGame is SmoothFollowGameDesktop)
					{
						_smoothFollowGame.SetSource(player.RightTrailPath);
					}
					else
					{
						_smoothFollowGame.SetSource(player.LeftTrailPath);
					}
				}
				if (_firstPersonCam != null)
				{
					_firstPersonCam.SetSource(player.LeftTrailPath);
				}
				if (wasCrashing && !IsCrashCam())
				{
					// Hands control back from the internal camera to the selected one, since the
					// crash takeover no longer applies.
					if (!_camOptions[_camIdx].HandlesCrashes)
					{
						_internalCam.Pause = true;
						UpdateReplayCamType();
						_customCam.Pause = _pause;
					}
				}
				using (var enumerator2 = _allCams.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						var targetCameraBase2 = enumerator2.Current;
						targetCameraBase2.Reset();
					}
					// Leaving the using block through return still disposes the enumerator, and it
					// skips the null-player branch below.
					return;
				}
			}
			// Reached only for a null player: every camera loses its target and faces forward.
			using (var enumerator3 = _allCams.GetEnumerator())
			{
				while (enumerator3.MoveNext())
				{
					var targetCameraBase3 = enumerator3.Current;
					targetCameraBase3.Target = null;
					targetCameraBase3.TargetDirection = Vector3.forward;
					targetCameraBase3.TargetVelocity = Vector3.zero;
				}
			}
		}

		public void UpdateCameras(float deltaTime)
		{
			// Needs a player set through SetTarget, otherwise _player is null here.
			var direction = _player.GetBoardForward().ToVector3();
			var velocity = _player.GetLastVelocityDelta().ToVector3();
			using (var enumerator = _allCams.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var targetCameraBase = enumerator.Current;
					targetCameraBase.OnTick(deltaTime);
					targetCameraBase.TargetDirection = direction;
					targetCameraBase.TargetVelocity = velocity;
				}
			}
		}

		public void SwitchToNextCamera(bool skipReplayCams)
		{
			var current = _camIdx;
			var found = false;
			var index = current + 1;
			// Searches forward from the slot after the current one, wrapping to 0. It skips
			// IsInternalCam entries, and also replay entries when skipReplayCams is set. Reaching
			// the current slot stops the search after one full cycle. For example, with options
			// [third person, first person, internal, debug] and current 1, index 3 (debug) is
			// chosen. With skipReplayCams it wraps to 0 instead.
			while (!found)
			{
				if (index >= _camOptions.Count)
				{
					index = 0;
				}
				if (index == current)
				{
					found = true;
				}
				if (!_camOptions[index].IsInternalCam)
				{
					if (skipReplayCams)
					{
						if (!_camOptions[index].IsReplayCam)
						{
							found = true;
						}
					}
					else
					{
						found = true;
					}
				}
				if (!found)
				{
					index++;
				}
			}
			if (!skipReplayCams && _camOptions[index].Type == CameraType.CAM_DEBUG)
			{
				var debugReplayCam = _allCams[index] as DebugReplayCam;
				if (debugReplayCam != null)
				{
					// A debug camera is first placed at the skier's current ragdoll position.
					debugReplayCam.PlaceCamera(_player.RagdollConfig.CurrentPosition().ToVector3());
				}
			}
			SelectCamera(index);
		}

		public bool TrySelectCamera(CameraType type)
		{
			// Returns true at once if the active camera already has that type; otherwise it
			// selects the first match in list order.
			if (_camOptions[_camIdx].Type == type)
			{
				return true;
			}
			for (var i = 0; i < _camOptions.Count; i++)
			{
				if (_camOptions[i].Type == type)
				{
					SelectCamera(i);
					return true;
				}
			}
			return false;
		}

		public void BindCameraData()
		{
			// Both the first-person and the follow camera must exist, because neither is
			// null-checked.
			_firstPersonCam.SetSource(_player.RagdollConfig);
			_smoothFollowGame.SetSource(_player.RagdollConfig);
		}

		public void UpdateSkierState(float time, float deltaTime, float blend)
		{
			if (!_hasReset)
			{
				_hasReset = true;
			}
			SetCameraDeltas(deltaTime);
			if (_firstPersonCam != null)
			{
				_firstPersonCam.IsFirstPersonFlying = false;
				_firstPersonCam.IsJitterActive = JitterEnabled;
			}
			if (_player == null)
			{
				return;
			}
			var statusChanged = _characterStatus != _player.GetStatus();
			_characterStatus = _player.GetStatus();
			if (_characterStatus >= SkierBase.SkierStatus.FINISHED)
			{
				if (_smoothFollowGame is SmoothFollowGame)
				{
					((SmoothFollowGame)_smoothFollowGame).FreezePosition = true;
				}
				else if (_smoothFollowGame is SmoothFollowGameDesktop)
				{
					((SmoothFollowGameDesktop)_smoothFollowGame).FreezePosition = true;
				}
			}
			else
			{
				if (_firstPersonCam != null)
				{
					_firstPersonCam.IsFirstPersonFlying = _player.IsAirborne();
				}
				// Read before any handover below, so this frame's checks use the selected camera's
				// setting.
				var handlesCrashes = _camOptions[_camIdx].HandlesCrashes;
				if (_player.IsReplaying)
				{
					// When a replay starts, control moves back from the internal camera to the
					// selected one, and _replaySet makes the next LateUpdate redo the first-person
					// hiding.
					if (!_internalCam.Pause && !handlesCrashes)
					{
						_internalCam.Pause = true;
						UpdateReplayCamType();
						_customCam.Pause = _pause;
					}
					_customCam.Reset();
					_player.RagdollConfig.Reset();
					_replaySet = true;
				}
				// When a crash begins while the selected camera is still running, the internal
				// camera takes over and the skier's body is shown again.
				if (IsCrashCam() && !handlesCrashes && _internalCam.Pause && !_customCam.Pause)
				{
					UpdateReplayCamType();
					_internalCam.Pause = _pause;
					_customCam.Pause = true;
					if (IsFirstPersonView)
					{
						SetFirstPersonVisibility(_player, false);
					}
				}
				var isCrashing = IsCrashCam();
				// _didFakeFacing makes the replay source change only when crashing starts or ends,
				// not every frame.
				if (isCrashing && !_didFakeFacing)
				{
					_didFakeFacing = true;
					SetReplaySource(null);
				}
				else if (!isCrashing && _didFakeFacing)
				{
					_didFakeFacing = false;
					SetReplaySource(_player.LeftTrailPath);
				}
				if (statusChanged)
				{
					UpdateReplayCamType();
				}
			}
			// Poses are applied on every call that has a player, including after the finish.
			UpdatePoses(time, blend);
		}

		private void UpdateReplayCamType()
		{
			ReplayCameraControl replayCameraControl = null;
			// CRASH applies only to an internal replay control during a crash; otherwise a
			// selected replay control is set back to REPLAY.
			var camType = ReplaySegment.CamType.REPLAY;
			if (IsCrashCam() && _internalCam is ReplayCameraControl)
			{
				replayCameraControl = _internalCam as ReplayCameraControl;
				camType = ReplaySegment.CamType.CRASH;
			}
			else if (_customCam is ReplayCameraControl)
			{
				replayCameraControl = _customCam as ReplayCameraControl;
			}
			if (replayCameraControl != null && replayCameraControl.CurrentCamType != camType)
			{
				replayCameraControl.CurrentCamType = camType;
			}
		}

		private void UpdatePoses(float time, float blend)
		{
			using (var enumerator = _allCams.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var targetCameraBase = enumerator.Current;
					targetCameraBase.ApplyInterpolatedPose(time);
				}
			}
		}

		private void SetReplaySource(Interpolator source)
		{
			for (var i = 0; i < _allCams.Count; i++)
			{
				var targetCameraBase = _allCams[i];
				if (targetCameraBase is ReplayCameraControl)
				{
					targetCameraBase.SetSource(source);
				}
			}
		}

		private bool IsCrashCam()
		{
			// False when there is no player.
			return _player != null && (_player.GetStatus() == SkierBase.SkierStatus.CRASHING || _player.GetStatus() == SkierBase.SkierStatus.FINISHEDCRASH);
		}

		private void SelectCamera(int index)
		{
			if (_camIdx == index)
			{
				return;
			}
			// The old camera's crash setting is read before _camIdx moves.
			var handlesCrashes = _camOptions[_camIdx].HandlesCrashes;
			_camIdx = index;
			var targetCameraBase = _allCams[index];
			var cameraOptions = _camOptions[index];
			var isCrashCam = IsCrashCam();
			var switched = false;
			// If the crash-handling setting differs during a crash: moving to a camera that does
			// not handle crashes hands running to the internal camera and keeps the new one
			// paused. Moving to one that does handle crashes pauses the internal camera and runs
			// the new one.
			if (isCrashCam && handlesCrashes != cameraOptions.HandlesCrashes)
			{
				if (!cameraOptions.HandlesCrashes)
				{
					if (_customCam != _internalCam)
					{
						_customCam.Pause = true;
						_internalCam.Pause = _pause;
						switched = true;
					}
					targetCameraBase.Pause = true;
				}
				else if (targetCameraBase != _internalCam)
				{
					_internalCam.Pause = true;
					targetCameraBase.Pause = _pause;
					switched = true;
				}
			}
			else
			{
				// Outside that case the new camera takes over the old one's pause state and the
				// old one is paused.
				targetCameraBase.Pause = _customCam.Pause;
				_customCam.Pause = true;
			}
			_customCam = targetCameraBase;
			RefreshFirstPersonState();
			// During a crash the pose is only applied when a handover actually happened.
			if (!isCrashCam || switched)
			{
				_customCam.ApplyPose();
			}
		}

		public void RefreshFirstPersonState()
		{
			var cameraOptions = _camOptions[_camIdx];
			if (IsFirstPersonView != cameraOptions.IsFirstPerson)
			{
				IsFirstPersonView = cameraOptions.IsFirstPerson;
				// During a crash the internal camera is showing, so body visibility is left
				// unchanged.
				if (!IsCrashCam())
				{
					SetFirstPersonVisibility(_player, IsFirstPersonView);
				}
			}
		}

		private void SetCameraDeltas(float deltaTime)
		{
			using (var enumerator = _allCams.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					var targetCameraBase = enumerator.Current;
					targetCameraBase.SetDelta(deltaTime);
				}
			}
		}

		public void SetTargetForActive(SkierPhysics player)
		{
			var cameraOptions = _camOptions[_camIdx];
			SetFirstPersonVisibility(player, cameraOptions.IsFirstPerson);
			var debugReplayCam = _allCams[_camIdx] as DebugReplayCam;
			if (debugReplayCam != null)
			{
				// Placement uses the stored _player, not the player argument.
				debugReplayCam.PlaceCamera(_player.RagdollConfig.CurrentPosition().ToVector3());
			}
		}

		private void SetFirstPersonVisibility(SkierPhysics player, bool firstPerson)
		{
			// With firstPerson true, the LOD component, the listed renderers, every renderer under
			// each LOD root and the material switchers are all turned off. With false, the LOD
			// component, the listed renderers and the switchers are turned back on, and the LOD
			// component is marked dirty.
			if (player == null || player.isInVisible)
			{
				return;
			}
			var gameObject = player.ModelSetup.MeshesRoot.gameObject;
			var component = gameObject.GetComponent<Lod>();
			component.enabled = !firstPerson;
			component.MarkDirty();
			var renderersToDisableForFirstPersonMode = player.ModelSetup.RenderersToDisableForFirstPersonMode;
			foreach (var renderer in renderersToDisableForFirstPersonMode)
			{
				renderer.enabled = !firstPerson;
			}
			if (firstPerson)
			{
				using (var enumerator2 = component.LodRoot.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						var transform = enumerator2.Current;
						foreach (var renderer2 in Lod.GetRenderers(transform))
						{
							renderer2.enabled = false;
						}
					}
				}
			}
			var components = player.ModelSetup.SkierAnimationRoot.GetComponents<MaterialSwitcher>();
			foreach (var materialSwitcher in components)
			{
				materialSwitcher.enabled = !firstPerson;
			}
		}

		public bool IsFirstPersonView;

		public bool JitterEnabled;

		public bool AllowPausing;

		/// <summary>
		/// The requested pause state, which goes to whichever of _customCam or _internalCam is
		/// currently running.
		/// </summary>
		private bool _pause;

		private Transform MyRoot;

		private TargetCameraBase _internalCam;

		private bool _didFakeFacing;

		private TargetCameraBase _customCam;

		/// <summary>
		/// Index into both _allCams and _camOptions, which are always the same length and order.
		/// </summary>
		private int _camIdx;

		private FirstPersonCam _firstPersonCam;

		private SkierPhysics _player;

		private bool _hasReset;

		private SkierBase.SkierStatus _characterStatus;

		private TargetCameraBase _smoothFollowGame;

		private RaceCamerasTrigger _trigger;

		private bool _replaySet;

		private List<CameraOptions> _camOptions = new List<CameraOptions>();

		private List<TargetCameraBase> _allCams = new List<TargetCameraBase>();

		[ObfuscatorSkipType]
		public struct CameraOptions
		{
			public bool HandlesCrashes;
			public bool IsFirstPerson;
			public bool IsInternalCam;
			public bool IsReplayCam;
			public CameraType Type;
		}

		[ObfuscatorSkipType]
		public enum CameraType
		{
			CAM_GENERIC,
			CAM_THIRD_PERSON,
			CAM_FIRST_PERSON,
			CAM_REPLAY,
			CAM_DEBUG,
			CAM_HELICOPTER
		}
	}
}
