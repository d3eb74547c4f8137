/*
 * Base skier logic that builds a skier's scene objects, steps its animation and ragdoll, and
 * switches it between visible, hidden and ghost rendering. SetupBase instantiates the "_Base"
 * object, reads its mount and camera nodes, and then calls SetupModel. SetupModel instantiates the
 * body model under the mount point, reparents camera and sound nodes onto it, and creates the
 * SkierAnimator. Each frame, UpdateSkier steps the animator and Tick updates animations and checks
 * for ground below the ragdoll. ChangeActive, EnableRagdoll and FreezeRagdoll share the
 * activeState, PhysicsPending and ragdollFrozen flags, and status comparisons rely on the
 * SkierStatus declaration order.
 */
using System.Collections.Generic;
using System.Linq;
using Appearances;
using Core;
using Geometry;
using Physics;
using RaceControls;
using UnityEngine;

namespace Skiing
{
	public abstract partial class SkierBase
	{
		/// <summary>
		/// Only stores references; no scene objects exist until SetupBase runs, so model-dependent
		/// members such as ModelSetup, SkierRig and SkierPhysics2 stay null until then.
		/// </summary>
		protected SkierBase(string prefabName, string instanceName, PhysicsManager raceClock, GhostData raceSource, Magic.Game.Common.User.Weather weather, RaceController raceController, GameRaceWorld session, bool isGhost, bool isOnlyLine)
		{
			PrefabName = prefabName;
			InstanceName = instanceName;
			RaceClock = raceClock;
			RaceSource = raceSource;
			Weather = weather;
			SetData(raceController);
			Session = session;
			this.isGhost = isGhost;
			this.isOnlyLine = isOnlyLine;
		}

		public virtual void OnSetup()
		{
		}

		public virtual void Cleanup()
		{
			if (GetData() != null)
			{
				GetData().OnRunStart();
			}
			// Only the base object is destroyed here; SkierModel is not destroyed separately.
			Object.Destroy(SkierBaseModel);
		}

		public virtual void UpdateSkier()
		{
			if (Sounds != null)
			{
				Sounds.Update(GetData().GetFlagEvent());
			}
			// SkierPhysics2 is created in SetupModel, so this guard skips stepping before the
			// model exists or when that setup failed.
			if (SkierPhysics2 != null)
			{
				// Once finished, lean and steer targets are zeroed before the step so the animator
				// settles into a neutral pose.
				if (GetStatus() == SkierStatus.FINISHED)
				{
					SkierPhysics2.Lean = 0f;
					SkierPhysics2.TargetSteer = 0f;
				}
				SkierPhysics2.Update((float)RaceClock.StepDuration);
			}
		}

		public virtual void ReadInputs()
		{
			GetData().ResetRun();
			// Raw controller values are scaled down by 1000, e.g. a stored 500 becomes 0.5;
			// UnusedInput is copied without scaling.
			BrakeInput = GetData().hockeBremse / 1000.0;
			LeftRightInput = GetData().linksRechts / 1000.0;
			DigitalLeftRightInput = GetData().linksRechtsDigital / 1000.0;
			JumpPressure = GetData().sprungDruecken / 1000.0;
			UnusedInput = GetData().notUsedNx;
		}

		/// <summary>
		/// Turns every rigidbody in the model into a simulated body with mass 0.5 and the velocity
		/// saved by ChangeActive; clearing PhysicsPending marks that saved velocity as consumed.
		/// </summary>
		public void EnableRagdoll(bool keepColliders)
		{
			PhysicsPending = false;
			foreach (Rigidbody rigidbody in SkierModel.GetComponentsInChildren(typeof(Rigidbody)))
			{
				rigidbody.isKinematic = false;
				rigidbody.detectCollisions = true;
				rigidbody.useGravity = true;
				rigidbody.mass = 0.5f;
				rigidbody.velocity = InitialVelocity;
				// Colliders on each rigidbody's own object are expected to be disabled at this
				// point, which the assert checks before they are switched on.
				if (!keepColliders)
				{
					Collider[] components = rigidbody.GetComponents<Collider>();
					if (components != null)
					{
						foreach (Collider collider in components)
						{
							Globals.Assert(!collider.enabled);
							collider.enabled = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike setGhostOff, this sets isInVisible and always runs, so Tick can call it again
		/// after a model rebuild to re-hide the fresh renderers.
		/// </summary>
		public virtual void HideGhost()
		{
			Globals.WarnCategoryMessage(LogCat.DEFAULT, "Skiing.SkierBase::HideGhost() aufgerufen", null);
			isInVisible = true;
			// The Lod component is disabled first, since it could otherwise switch the renderers
			// back on.
			Lod component = ModelSetup.MeshesRoot.GetComponent<Lod>();
			component.enabled = false;
			GhostAlphaBlender[] componentsInChildren = SkierBaseModel.GetComponentsInChildren<GhostAlphaBlender>();
			if (componentsInChildren != null)
			{
				foreach (GhostAlphaBlender ghostAlphaBlender in componentsInChildren)
				{
					ghostAlphaBlender.enabled = false;
				}
			}
			SkinnedMeshRenderer[] componentsInChildren2 = ModelSetup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren2)
			{
				skinnedMeshRenderer.enabled = false;
			}
			MeshRenderer[] componentsInChildren3 = SkierRig.parent.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren3)
			{
				meshRenderer.enabled = false;
			}
			SkierPhysics2.ResetAnimations();
			if (ShadowBlob != null)
			{
				ShadowBlob.enabled = false;
			}
		}

		/// <summary>
		/// Does the same rendering shutdown as HideGhost but leaves isInVisible unchanged, and a
		/// disabled Lod is taken as proof it already ran, making repeat calls no-ops.
		/// </summary>
		public void setGhostOff()
		{
			Lod component = ModelSetup.MeshesRoot.GetComponent<Lod>();
			if (!component.enabled)
			{
				return;
			}
			Globals.WarnCategoryMessage(LogCat.DEFAULT, "Skiing.SkierBase::setGhostOff() aufgerufen", null);
			component.enabled = false;
			GhostAlphaBlender[] componentsInChildren = SkierBaseModel.GetComponentsInChildren<GhostAlphaBlender>();
			if (componentsInChildren != null)
			{
				foreach (GhostAlphaBlender ghostAlphaBlender in componentsInChildren)
				{
					ghostAlphaBlender.enabled = false;
				}
			}
			SkinnedMeshRenderer[] componentsInChildren2 = ModelSetup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren2)
			{
				skinnedMeshRenderer.enabled = false;
			}
			MeshRenderer[] componentsInChildren3 = SkierRig.parent.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren3)
			{
				meshRenderer.enabled = false;
			}
			SkierPhysics2.ResetAnimations();
			if (ShadowBlob != null)
			{
				ShadowBlob.enabled = false;
			}
		}

		/// <summary>
		/// Only acts on an active, not yet frozen ragdoll; ragdollFrozen is cleared again only when
		/// ChangeActive deactivates the skier.
		/// </summary>
		public void FreezeRagdoll()
		{
			if (!IsActiveState() || ragdollFrozen)
			{
				return;
			}
			ragdollFrozen = true;
			foreach (Rigidbody rigidbody in SkierModel.GetComponentsInChildren(typeof(Rigidbody)))
			{
				rigidbody.velocity = Vector3.zero;
				rigidbody.detectCollisions = false;
				rigidbody.useGravity = false;
				// Bodies are stopped and made kinematic without gravity or collisions, so they
				// stay fixed where they are.
				rigidbody.isKinematic = true;
			}
		}

		public virtual void Tick(double time, double deltaTime, bool isReplay)
		{
			// Statuses before STARTANIMATION are UNINITIALIZED and BEFORE_START, because the
			// comparison follows the enum declaration order.
			if (GetData() != null && status < SkierStatus.STARTANIMATION)
			{
				GetData().OnEnd();
			}
			// The rebuild flag is read and cleared in one step, so a rebuild from SetupModel is
			// handled on exactly one tick.
			bool rebuilt = modelRebuilt;
			modelRebuilt = false;
			if (isInVisible)
			{
				// A rebuilt model comes back with its renderers enabled, so a skier that should
				// stay invisible is hidden again before returning.
				if (rebuilt)
				{
					HideGhost();
				}
				return;
			}
			SkierPhysics2.UpdateAnimations((float)time, (float)deltaTime);
			// A fall-through check for a live ragdoll: a ray is cast straight down from the rig
			// against each track collider up to 10000 units, and the loop stops at the first hit.
			if (!ragdollFrozen && IsActiveState() && TrackColliders != null && TrackColliders.Count > 0)
			{
				Ray ray = new Ray(SkierRig.position, new Vector3(0f, -1f, 0f));
				bool flag = false;
				for (int j = 0; j < TrackColliders.Count && !flag; j++)
				{
					RaycastHit raycastHit;
					flag |= TrackColliders[j].Raycast(ray, out raycastHit, 10000f);
				}
				// If no collider lies below the rig, the ragdoll would drop endlessly, so it is
				// frozen in place and the position is logged.
				if (!flag)
				{
					Globals.WarnCategoryMessage(LogCat.PHYSICS, "Ragdoll will fall through at: " + SkierRig.position, null);
					FreezeRagdoll();
				}
			}
		}

		public void ProcessFrame()
		{
			J();
		}

		public virtual void Reset()
		{
			RaceSource.FirstRaceData().raceData.moveEventBackward(0);
		}

		/// <summary>
		/// A null target clears and resets every ghost blender; otherwise each blender is pointed
		/// at the other skier's rig transform.
		/// </summary>
		public void SetGhostTarget(SkierBase target)
		{
			GhostAlphaBlender[] componentsInChildren = SkierBaseModel.GetComponentsInChildren<GhostAlphaBlender>();
			if (componentsInChildren != null)
			{
				foreach (GhostAlphaBlender ghostAlphaBlender in componentsInChildren)
				{
					if (target == null)
					{
						ghostAlphaBlender.Target = null;
						ghostAlphaBlender.Reset();
					}
					else
					{
						ghostAlphaBlender.Target = target.SkierRig.transform;
					}
				}
			}
		}

		/// <summary>
		/// Deactivation always clears ragdollFrozen. If the state already matches, an inactive
		/// visible skier is simply shown again. Activation is ignored while the skier is invisible.
		/// Deactivating rebuilds the model from the prefab. Activating stores the velocity and
		/// raises PhysicsPending for EnableRagdoll.
		/// </summary>
		protected void ChangeActive(bool isActive, Vector3D velocity)
		{
			if (!isActive)
			{
				ragdollFrozen = false;
			}
			if (IsActiveState() == isActive)
			{
				if (!isActive && !isInVisible)
				{
					ShowSkier();
				}
				return;
			}
			if (isActive && isInVisible)
			{
				return;
			}
			SetActive(isActive);
			if (!isActive)
			{
				SetupModel();
				return;
			}
			InitialVelocity = velocity.ToVector3();
			PhysicsPending = true;
			if (ShadowBlob != null)
			{
				ShadowBlob.ManualMode = true;
			}
		}

		protected virtual void SetupModel()
		{
			// The template prefab is looked up by name in the scene, so it must exist as a scene
			// object under PrefabName.
			GameObject gameObject = GameObject.Find(PrefabName);
			if (gameObject == null)
			{
				Globals.ReportError("Could not find skier model", null);
				return;
			}
			if (SkierModel != null)
			{
				Object.Destroy(SkierModel);
				Globals.ReportError("existing skier model destroyed", null);
			}
			// The copy is parented to MountPoint with zeroed local position and rotation, so
			// MountPoint must already be set by SetupBase.
			SkierModel = (Object.Instantiate(gameObject) as GameObject);
			if (SkierModel == null)
			{
				Globals.ReportError("Could not instantiate skier '" + PrefabName + "'", null);
				return;
			}
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "SetupSkier: model setup named '" + InstanceName + "'", null);
			SkierModel.name = InstanceName + "Model";
			SkierModel.transform.parent = MountPoint;
			SkierModel.transform.localPosition = Vector3.zero;
			SkierModel.transform.localRotation = Quaternion.identity;
			ModelSetup = SkierModel.GetComponent<SkierSetup>();
			if (ModelSetup == null)
			{
				Globals.ReportError("Could not find SkierSetupScript", null);
				return;
			}
			// SelectModel runs before anything that reads MeshesRoot, because it may replace
			// MeshesRoot with the chosen appearance model.
			SelectModel();
			MaterialSwitcher[] components = ModelSetup.ShadowBlobMaterialSwitcher.GetComponents<MaterialSwitcher>();
			foreach (MaterialSwitcher materialSwitcher in components)
			{
				if (materialSwitcher.OriginalMaterial.name == ModelSetup.ShadowBlobMaterial.name)
				{
					foreach (Material material in materialSwitcher.Materials)
					{
						Color color = material.GetColor("_Color");
						// Only shadow materials derived from the configured shadow blob material
						// are changed: alpha 0.5 during snow and 1 otherwise.
						color.a = ((Weather != Magic.Game.Common.User.Weather.SNOW) ? 1f : 0.5f);
						material.SetColor("_Color", color);
					}
				}
			}
			ModelSetup.MeshesRoot.transform.parent = ModelSetup.SkierRig.transform;
			Transform camTargetRoot = ModelSetup.CamTargetRoot;
			// Local values are saved before reparenting and written back afterwards, because
			// assigning Transform.parent keeps the world pose by default; this way the offsets
			// stay relative to the new model's camera root.
			Vector3 localPosition = CamTarget.localPosition;
			Quaternion localRotation = CamTarget.localRotation;
			Vector3 localScale = CamTarget.localScale;
			CamTarget.parent = camTargetRoot;
			CamTarget.localPosition = localPosition;
			CamTarget.localRotation = localRotation;
			CamTarget.localScale = localScale;
			if (soundBaseNode != null)
			{
				localPosition = soundBaseNode.localPosition;
				localRotation = soundBaseNode.localRotation;
				localScale = soundBaseNode.localScale;
				soundBaseNode.parent = camTargetRoot;
				soundBaseNode.localPosition = localPosition;
				soundBaseNode.localRotation = localRotation;
				soundBaseNode.localScale = localScale;
			}
			LeftFootTransform = ModelSetup.LeftFoot.transform;
			RightFootTransform = ModelSetup.RightFoot.transform;
			AnimationRoot = ModelSetup.SkierAnimationRoot;
			SkierRig = ModelSetup.SkierRig.transform;
			SkierPhysics2 = new SkierAnimator(this);
			ShadowBlob = SkierModel.GetComponentInChildren<ShadowBlobCaster>();
			if (ShadowBlob == null)
			{
				Globals.ReportError("Could not find ShadowBlobCaster", null);
			}
			else
			{
				ShadowBlob.ManualMode = true;
				// The shadow caster is given the track collision objects, the same set that
				// SetupBase scans for TrackColliders.
				ShadowBlob.CollectColliders(Session.TrackPhysics().qN.TrackCollisionUnity);
			}
			Tracks = SkierModel.GetComponentsInChildren<SkierTracks>();
			J();
			SetLineColor(LineColor);
			ApplyQualityLod();
			// LOW and MEDIUM both pass this check given the enum order, and their Lod is started
			// explicitly after ApplyQualityLod has changed its distances.
			if (Quality <= SkierQuality.MEDIUM)
			{
				ModelSetup.MeshesRoot.GetComponent<Lod>().Start();
			}
			modelRebuilt = true;
		}

		/// <summary>
		/// The color is stored even when the model has no RacingLine, so a later rebuild applies it
		/// through SetupModel.
		/// </summary>
		public void SetLineColor(Color color)
		{
			LineColor = color;
			RacingLineRenderer = SkierModel.GetComponentInChildren<RacingLine>();
			if (RacingLineRenderer == null)
			{
				return;
			}
			RacingLineRenderer.LineColor = LineColor;
		}

		public virtual void SetupBase(bool isReplay)
		{
			// Reset rewinds the race data's event position before any objects are built.
			Reset();
			GameObject gameObject = GameObject.Find(PrefabName + "_Base");
			if (gameObject == null)
			{
				Globals.ReportError("Could not find skier model base (" + PrefabName + "_Base)", null);
				return;
			}
			SkierBaseModel = (Object.Instantiate(gameObject) as GameObject);
			if (SkierBaseModel == null)
			{
				Globals.ReportError("Could not instantiate skier model base", null);
				return;
			}
			SkierBaseModel.name = InstanceName;
			BaseTransform = SkierBaseModel.transform;
			BaseSetup = SkierBaseModel.GetComponent<SkierBaseSetup>();
			if (BaseSetup == null)
			{
				Globals.ReportError("missing SkierBaseSetup.", null);
				return;
			}
			CamTarget = BaseSetup.CamTarget;
			soundBaseNode = BaseSetup.SoundBaseNode;
			MountPoint = BaseSetup.SkierMountPoint;
			MountLocalPosition = MountPoint.localPosition;
			SetupModel();
			// Starts from 0, not the field's default of 200, and keeps the largest distance from
			// any Lod on the non-null models; with no Lod at all it stays 0.
			MaxLodDistance = 0f;
			foreach (Transform transform in ModelSetup.Models.Where(IsNotNull))
			{
				Lod component = transform.GetComponent<Lod>();
				if (component != null)
				{
					foreach (float num in component.Distances)
					{
						MaxLodDistance = Mathf.Max(MaxLodDistance, num);
					}
				}
			}
			// TrackColliders is created only when a non-null track object exists, so it stays null
			// if there are none and Tick then skips the fall-through check.
			foreach (GameObject gameObject2 in Session.TrackPhysics().qN.TrackCollisionUnity)
			{
				if (gameObject2 != null)
				{
					if (TrackColliders == null)
					{
						TrackColliders = new List<MeshCollider>();
					}
					TrackColliders.AddRange(gameObject2.GetComponentsInChildren<MeshCollider>());
				}
			}
		}

		public virtual void ShowSkier()
		{
			Globals.WarnCategoryMessage(LogCat.DEFAULT, "Skiing.SkierBase::ShowSkier() Aufruf", null);
			// Visibility is flagged even when the early return below fires, so an active skier
			// becomes visible again after its next deactivation.
			isInVisible = false;
			if (IsActiveState())
			{
				Globals.WarnCategoryMessage(LogCat.DEFAULT, "Skiing.SkierBase::ShowSkier() ohne Wirkung", null);
				return;
			}
			// isOnlyLine only triggers a warning; rendering is restored anyway.
			if (isOnlyLine)
			{
				Globals.WarnCategoryMessage(LogCat.DEFAULT, "Skiing.SkierBase::ShowSkier() isOnlyLine aktiv", null);
			}
			Lod component = ModelSetup.MeshesRoot.GetComponent<Lod>();
			component.enabled = true;
			// MarkDirty is called after re-enabling so the Lod re-evaluates its level instead of
			// keeping stale state from before the hide.
			component.MarkDirty();
			SkinnedMeshRenderer[] componentsInChildren = ModelSetup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in componentsInChildren)
			{
				skinnedMeshRenderer.enabled = true;
			}
			MeshRenderer[] componentsInChildren2 = SkierRig.parent.GetComponentsInChildren<MeshRenderer>();
			foreach (MeshRenderer meshRenderer in componentsInChildren2)
			{
				meshRenderer.enabled = true;
			}
			GhostAlphaBlender[] componentsInChildren3 = SkierBaseModel.GetComponentsInChildren<GhostAlphaBlender>();
			if (componentsInChildren3 != null)
			{
				foreach (GhostAlphaBlender ghostAlphaBlender in componentsInChildren3)
				{
					ghostAlphaBlender.enabled = true;
				}
			}
			if (ShadowBlob != null)
			{
				ShadowBlob.enabled = true;
			}
		}

		public virtual void Start()
		{
		}

		public virtual void StopShadow()
		{
			if (ShadowBlob != null)
			{
				ShadowBlob.Stop = true;
			}
		}

		/// <summary>
		/// Only the model whose index equals the appearance's PlayerModel stays active and becomes
		/// MeshesRoot; an out-of-range index deactivates every model and keeps the previous
		/// MeshesRoot, and a non-AvatarAppearance source changes nothing.
		/// </summary>
		public void SelectModel()
		{
			AvatarAppearance appearance = RaceSource.ResultDetails as AvatarAppearance;
			if (appearance != null)
			{
				for (int i = 0; i < ModelSetup.Models.Length; i++)
				{
					Transform transform = ModelSetup.Models[i];
					if (i == appearance.PlayerModel)
					{
						ModelSetup.MeshesRoot = transform;
					}
					transform.gameObject.SetActive(i == appearance.PlayerModel);
				}
			}
		}

		private static bool IsNotNull(Transform transform)
		{
			return transform != null;
		}

		/// <summary>
		/// Elapsed race time is the frame count times the step duration, e.g. frame 120 at a step
		/// of 0.01 gives 1.2.
		/// </summary>
		public double CurrentTime()
		{
			return currentFrame * RaceClock.StepDuration;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public SkierStatus GetStatus()
		{
			return status;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SetStatus(SkierStatus newStatus)
		{
			// For the finish animation, a mount raised above HeightThreshold is lowered to 0.1,
			// e.g. a stored y of 0.35 becomes 0.1; lower mounts are left as they are. Any other
			// status restores the stored mount position.
			if (newStatus == SkierStatus.FINISHANIMATION)
			{
				Vector3 position = MountLocalPosition;
				if (MountLocalPosition.y > HeightThreshold)
				{
					position.y = 0.1f;
					MountPoint.localPosition = position;
				}
			}
			else
			{
				MountPoint.localPosition = MountLocalPosition;
			}
			// Leaving FINISHANIMATION is logged separately from the general status trace below.
			if (status == SkierStatus.FINISHANIMATION && newStatus != SkierStatus.FINISHANIMATION)
			{
				Globals.TraceCategoryMessage(LogCat.PHYSICS, "Set FinishAnimation to " + newStatus, null);
			}
			status = newStatus;
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "New SkierStatus: " + newStatus, null);
		}

		[System.Runtime.CompilerServices.SpecialName]
		public RaceController GetData()
		{
			return raceController;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetData(RaceController controller)
		{
			raceController = controller;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsInactive()
		{
			// Given the enum order, STOPPED, FINISHED, FINISHANIMATION and FINISHEDCRASH count as
			// inactive, as does any forced stop.
			return ForceStopped || GetStatus() >= SkierStatus.STOPPED;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public bool IsActiveState()
		{
			return activeState;
		}

		[System.Runtime.CompilerServices.SpecialName]
		protected void SetActive(bool value)
		{
			activeState = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public int GetCurrentFrame()
		{
			return currentFrame;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public double GetTimeStep()
		{
			return RaceClock.StepRate;
		}

		public void ApplyQualityLod()
		{
			// LOW quality drops the first LOD threshold to 0 and halves the next two, e.g.
			// distances 0, 40, 80 become 0, 20, 40; the Lod needs at least three entries.
			if (Quality == SkierQuality.LOW)
			{
				Lod component = ModelSetup.MeshesRoot.GetComponent<Lod>();
				component.Distances[0] = 0f;
				component.Distances[1] = component.Distances[1] / 2f;
				component.Distances[2] = component.Distances[2] / 2f;
			}
			// LOW and MEDIUM skin with one bone per vertex, and HIGH uses four.
			SkinQuality quality = (Quality <= SkierQuality.MEDIUM) ? SkinQuality.Bone1 : SkinQuality.Bone4;
			foreach (SkinnedMeshRenderer skinnedMeshRenderer in ModelSetup.MeshesRoot.GetComponentsInChildren<SkinnedMeshRenderer>())
			{
				skinnedMeshRenderer.quality = quality;
			}
		}

		public bool isGhost;

		public bool isOnlyLine;

		public bool isInVisible;

		public int ghostOffsetFrames;

		/// <summary>
		/// Mount heights above this value are lowered to 0.1 during the finish animation in
		/// SetStatus.
		/// </summary>
		protected const double HeightThreshold = 0.1;

		public bool IsActive;

		public GhostData RaceSource;

		public bool PhysicsPending;

		public bool IsAttached;

		public SkierAnimator SkierPhysics2;

		public Transform CamTarget;

		public GameObject SkierModel;

		public Transform SkierRig;

		public GameObject SkierBaseModel;

		public SkierBaseSetup BaseSetup;

		public SkierSetup ModelSetup;

		public SkierControllerBase Sounds;

		protected bool ForceStopped;

		protected double JumpPressure;

		protected double UnusedInput;

		protected double LeftRightInput;

		protected double DigitalLeftRightInput;

		protected double BrakeInput;

		protected string InstanceName;

		protected Transform LeftFootTransform;

		protected string PrefabName;

		/// <summary>
		/// Set at the end of SetupModel and consumed by the next Tick.
		/// </summary>
		private bool modelRebuilt;

		protected PhysicsManager RaceClock;

		public int currentFrame;

		protected GameRaceWorld Session;

		protected RacingLine RacingLineRenderer;

		protected Vector3 InitialVelocity;

		/// <summary>
		/// Set only by FreezeRagdoll; it stops both the repeat freeze and Tick's fall-through
		/// raycasts.
		/// </summary>
		private bool ragdollFrozen;

		protected Transform RightFootTransform;

		protected ShadowBlobCaster ShadowBlob;

		protected Transform AnimationRoot;

		protected Transform MountPoint;

		/// <summary>
		/// Mount position captured in SetupBase, which SetStatus restores after the finish
		/// animation has lowered it.
		/// </summary>
		protected Vector3 MountLocalPosition;

		protected Transform BaseTransform;

		private Transform soundBaseNode;

		protected SkierTracks[] Tracks;

		protected List<MeshCollider> TrackColliders;

		protected Magic.Game.Common.User.Weather Weather;

		private RaceController raceController;

		private bool activeState;

		public bool IsInteractive = true;

		public float MaxLodDistance = 200f;

		public SkierQuality Quality = SkierQuality.HIGH;

		/// <summary>
		/// Default racing line color is red at 35 percent alpha.
		/// </summary>
		public Color LineColor = new Color(1f, 0f, 0f, 0.35f);

		public Interpolator RagdollConfig = new Interpolator(true);

		private SkierStatus status = SkierStatus.BEFORE_START;

		/// <summary>
		/// Declaration order matters, because GetStatus results are compared with &lt; and &gt;= in
		/// Tick and IsInactive.
		/// </summary>
		[ObfuscatorSkipType]
		public enum SkierStatus
		{
			UNINITIALIZED,
			BEFORE_START,
			STARTANIMATION,
			STARTING,
			RACING,
			CRASHING,
			STOPPED,
			FINISHED,
			FINISHANIMATION,
			FINISHEDCRASH
		}

		[ObfuscatorSkipType]
		public enum SkierQuality
		{
			LOW,
			MEDIUM,
			HIGH
		}
	}
}
