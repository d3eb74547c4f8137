/*
 * Drives one skier's run over a fixed-step board simulation: each step StepRace applies inputs and
 * air friction, advances BoardPhysics, checks the crash sources and updates race progress, while
 * UpdateSkier feeds the resulting pose to trails, shadow, racing line and animation targets and
 * Tick samples it at render time. Crashes start a countdown that ends in Respawn and StartRacing,
 * which beam the board back onto the spline through BeamToTrack. Periodic snapshots let
 * gotoSnapShot rewind or jump to a saved frame, and removeData trims recorded data past the
 * current frame. A live skier records positions, while a replayed one checks its positions against
 * the recorded ones each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Scheduling;
using RaceControls;
using Geometry;
using Physics;
using Appearances;
using App.Serialization;
using Magic.Game.Common.User;

namespace Skiing
{
	public partial class SkierPhysics : SkierBase
	{
		/// <summary>
		/// Magnitude of the last velocity delta when a crash was detected; StartRacing resets it to
		/// zero.
		/// </summary>
		public double CrashSpeed;

		/// <summary>
		/// Runs its own update each step once the status ordinal reaches 7, unless the run ended by
		/// time bomb.
		/// </summary>
		private FinishRunController finishRun;

		public bool extraTrace;

		private BoardPhysics physics;

		public SplineCurve Spline;

		/// <summary>
		/// Set by FinishRun; decides whether a later Crash hides the ghost or plays a finishing
		/// crash.
		/// </summary>
		private bool finishedByTimeBomb;

		private double defaultCrashDuration = 3.0;

		public bool IsReplaying;

		private double previousHeight;

		private double previousVerticalSpeed = 0.0;

		/// <summary>
		/// Seconds left in the current crash; any positive value makes IsInactive true and StepRace
		/// skip physics until it counts down to Respawn.
		/// </summary>
		protected double CrashTimer;

		/// <summary>
		/// Distance supplied by TakeRespawn for the next respawn; -1 means Respawn backs up by
		/// respawnBacktrack from the current distance instead.
		/// </summary>
		private double respawnDistance = -1.0;

		private double distance;

		/// <summary>
		/// Distance from the previous step: UpdateDistance copies the old distance here before
		/// sampling the new one.
		/// </summary>
		private double offset;

		/// <summary>
		/// While positive, ApplyInputs forces the throttle to -0.5; StepRace sets it to 1.5 when
		/// the race data reports finished.
		/// </summary>
		protected double MissedFlagTimer;

		/// <summary>
		/// Countdown after a crash that happens at status ordinal 6 or above; reaching zero hides
		/// the ghost and sets FINISHEDCRASH.
		/// </summary>
		protected double FinishCrashTimer;

		/// <summary>
		/// Ride force applied on the step that leaves STARTANIMATION; the constructor replaces
		/// values of zero or below with 5.
		/// </summary>
		protected double StartDelay;

		private double respawnBacktrack = 20.0;

		/// <summary>
		/// Index of the air friction entry in force; -1 means none has been reached and friction
		/// stays at 1.0.
		/// </summary>
		private int airFrictionIndex = -1;

		private XmlAppTrackAirfriction[] airFrictions;
		private XmlAppTrackAirfriction currentAirFriction;

		public bool isLiveSkier;

		protected Collider2 Obstacles;

		protected float CameraHeight;

		/// <summary>
		/// Snapshots in ascending Frame order, since UpdateSkier only appends one whose frame is
		/// later than the last; removeData depends on that order.
		/// </summary>
		private List<snapShot> snapShotList;

		/// <summary>
		/// Steps between snapshots, derived in the constructor from a configured time span.
		/// </summary>
		private int snapShotInterval;

		/// <summary>
		/// Index of the newest snapshot whose Frame is not after currentFrame, or -1 when there is
		/// none.
		/// </summary>
		private int currentSnapShot = -1;

		protected SkierSnowSpray Trail;

		public Interpolator LeftTrailPath = new Interpolator(true);

		public Interpolator RightTrailPath = new Interpolator(true);

		public Interpolator CenterTrailPath = new Interpolator(true);

		public Vector3D GetBoardForward()
		{
			return this.physics.GetBoardForward();
		}

		public bool IsInactive()
		{
			return this.CrashTimer > 0.0;
		}

		public bool IsAirborne()
		{
			return this.physics.IsAirborne();
		}

		public bool WasAirborne()
		{
			return this.physics.WasAirborne();
		}

		public double GetLateralSpeed()
		{
			return this.physics.GetLateralSpeed();
		}

		public double GetForwardSpeed()
		{
			return this.physics.GetForwardSpeed();
		}

		public double GetLateralForce()
		{
			return this.physics.lateralForce;
		}

		public double GetHeightAboveGround()
		{
			return this.physics.GetHeightAboveGround();
		}

		public double GetVerticalSpeed()
		{
			return this.physics.GetVerticalSpeed();
		}

		public Vector3D GetCurrentPosition()
		{
			return this.physics.GetCurrentPosition();
		}

		public Vector3D GetPreviousPosition()
		{
			return this.physics.GetPreviousPosition();
		}

		public int SnapShotCount()
		{
			if (this.snapShotList == null)
			{
				return 0;
			}
			return this.snapShotList.Count;
		}

		/// <summary>
		/// Returns currentSnapShot, or the one before it when that snapshot is at or after the
		/// current frame, so the result is strictly earlier; -1 when no snapshot qualifies.
		/// </summary>
		public int getPreviousSnapShot()
		{
			int index = this.currentSnapShot;
			if (index >= 0)
			{
				snapShot current = this.snapShotList[index];
				if (current.Frame >= this.currentFrame)
				{
					index--;
				}
			}
			return index;
		}

		/// <summary>
		/// Reports the board's normal load, which UpdateTracks and UpdateStats use as speed.
		/// </summary>
		public double Speed()
		{
			return this.physics.GetNormalLoad();
		}

		public double Distance()
		{
			return this.distance;
		}

		protected void SetDistance(double value)
		{
			this.distance = value;
		}

		public Vector3D GetLastVelocityDelta()
		{
			return this.physics.GetLastVelocityDelta();
		}

		public double Offset()
		{
			return this.offset;
		}

		protected void SetOffset(double value)
		{
			this.offset = value;
		}

		public override void OnSetup()
		{
			// Places the board 5 units of checkpoint time before the current checkpoint and gives
			// it a ride force of 5.
			this.BeamToTrack(this.GetData().GetCurrentCheckpointTime() - 5.0, false);
			this.physics.SetRideForce(5.0);
		}

		public override void Cleanup()
		{
			base.Cleanup();
			if (this.Sounds != null)
			{
				this.Sounds.Release();
				this.Sounds = null;
			}
		}

		/// <summary>
		/// Advances the simulation by one step, then pushes the new pose to visuals, and finally
		/// maintains the snapshot list and currentSnapShot.
		/// </summary>
		public override void UpdateSkier()
		{
			this.StepRace();
			this.UpdateTrailPaths(false);
			// The animation targets are fed straight from board values: angular speed as lean
			// target, airborne as pushing, and the steering and balance inputs.
			this.SkierPhysics2.TargetLean = (float)this.physics.GetAngularSpeed();
			this.SkierPhysics2.IsPushing = this.physics.IsAirborne();
			this.SkierPhysics2.Lean = (float)this.physics.slipFriction;
			this.SkierPhysics2.TargetSteer = (float)this.physics.overrideFriction;
			this.SkierPhysics2.TargetCrouch = (float)this.physics.balance;
			if (this.ShadowBlob != null)
			{
				Vector3D shadowPoint = this.physics.GetGroundPoint();
				shadowPoint.Y += 0.15;
				this.ShadowBlob.SetManualTargets(shadowPoint, this.physics.GetGroundUp(), (float)this.physics.GetCurrentSpeed());
			}
			if (this.RacingLineRenderer != null)
			{
				Vector3D linePoint = this.physics.GetGroundPoint();
				linePoint.Y += 0.125;
				this.RacingLineRenderer.SetTargets(linePoint, this.physics.GetBoardRight());
			}
			if (this.IsInteractive)
			{
				this.Trail.EmitSnowSpray(this.currentFrame);
			}
			base.UpdateSkier();
			// Snapshots are neither taken nor tracked when there is no list or once the status
			// ordinal is 6 or above.
			if (this.snapShotList == null || (int)base.GetStatus() >= 6)
			{
				return;
			}
			// Example: with snapShotInterval 150, a snapshot is added at steps 150, 300, 450 and
			// so on, but not when the last one already holds this frame or a later one.
			if (this.RaceClock.stepCount > 0 && this.RaceClock.stepCount % this.snapShotInterval == 0)
			{
				if (this.snapShotList.Count <= 0 || this.snapShotList[this.snapShotList.Count - 1].Frame < this.currentFrame)
				{
					snapShot item = default(snapShot);
					item.saveData(this);
					this.snapShotList.Add(item);
					if (Globals.isTrace())
					{
						Globals.trace(LogCat.PHYSICS, "Add physic snapshot " + (this.snapShotList.Count), null);
					}
				}
			}
			// After a jump back in time the cached index can point past the list or at a future
			// snapshot, so the search restarts from the beginning.
			if (this.currentSnapShot >= this.snapShotList.Count || (this.currentSnapShot >= 0 && this.snapShotList[this.currentSnapShot].Frame > this.currentFrame))
			{
				this.currentSnapShot = -1;
			}
			if (this.snapShotList.Count > 0)
			{
				// Moves forward to the last snapshot at or before currentFrame: with frames 0, 150
				// and 300 at frame 200, the index ends at 1.
				for (int i = this.currentSnapShot + 1; i < this.snapShotList.Count; i++)
				{
					if (this.snapShotList[i].Frame > this.currentFrame)
					{
						break;
					}
					this.currentSnapShot = i;
				}
			}
		}

		public override void ReadInputs()
		{
			base.ReadInputs();
			// Position recording and checking only run while the status ordinal is 6 or below.
			if ((int)base.GetStatus() <= 6)
			{
				if (this.isLiveSkier)
				{
					// A live skier stores its position every 300 steps for later replays to
					// compare against.
					if (this.RaceClock.stepCount % 300 == 0)
					{
						this.RaceSource.FirstRaceData().raceData.addPosition(this.RaceClock.stepCount, this.physics.GetCurrentPosition());
					}
				}
				else
				{
					Vector3D recordedPosition;
					// A replayed skier compares against the recorded position for this frame and
					// logs both positions when they differ.
					bool found = this.RaceSource.FirstRaceData().raceData.readPosition(this.currentFrame, out recordedPosition);
					if (found && recordedPosition != this.physics.GetCurrentPosition())
					{
						Globals.ReportError("Physic is asynchron! " + (this.currentFrame), null);
						Globals.ReportError(recordedPosition.ToString(), null);
						Globals.ReportError(this.physics.GetCurrentPosition().ToString(), null);
					}
				}
			}
		}

		public override void Tick(double deltaTime, double interpolation, bool applyGhostOffset)
		{
			// A dirty pose means the state was just restored, so the animation, shadow and racing
			// line are reset to the current ground point instead of blending from the old pose.
			this.IsReplaying = this.RagdollConfig.PositionDirty;
			if (this.IsReplaying)
			{
				this.RagdollConfig.Reset();
				this.SkierPhysics2.Reset();
				if (this.ShadowBlob != null)
				{
					this.ShadowBlob.SetManualTargets(this.physics.GetGroundPoint(), this.physics.GetGroundUp(), 0f);
					this.ShadowBlob.SetManualTargets(this.physics.GetGroundPoint(), this.physics.GetGroundUp(), 0f);
				}
				if (this.RacingLineRenderer != null)
				{
					this.RacingLineRenderer.SetTargets(this.physics.GetGroundPoint(), this.physics.GetBoardRight());
					this.RacingLineRenderer.SetTargets(this.physics.GetGroundPoint(), this.physics.GetBoardRight());
					this.RacingLineRenderer.AddStripe(false, false);
				}
			}
			// The root transform is sampled between the last two pushed poses using the render
			// interpolation factor.
			this.BaseTransform.position = this.RagdollConfig.SamplePosition(interpolation).ToVector3();
			this.BaseTransform.rotation = this.RagdollConfig.SampleRotation(interpolation).ToQuaternion();
			base.Tick(deltaTime, interpolation, applyGhostOffset);
			if (this.ShadowBlob != null)
			{
				this.ShadowBlob.UpdateManual((float)interpolation);
			}
			this.UpdateTracks(applyGhostOffset);
			this.UpdateRacingLineTime(interpolation);
		}

		public override void SetupBase(bool active)
		{
			base.SetupBase(active);
			if (!this.isGhost)
			{
				this.Sounds = new SkierSounds(this, this.Weather);
			}
		}

		public override void ShowSkier()
		{
			// While crashed, only the invisible flag is cleared (unless the skier is line-only)
			// and the base display logic is skipped.
			if (this.IsInactive())
			{
				if (!this.isOnlyLine)
				{
					this.isInVisible = false;
				}
				return;
			}
			base.ShowSkier();
		}

		public override void Start()
		{
			base.Start();
			base.SetStatus(SkierStatus.STARTANIMATION);
			// Runs the ghost offset frames synchronously with a fixed 0.0333 step and no
			// interpolation, then takes the first snapshot, so snapshot 0 holds the state after
			// the offset.
			int frames = this.ghostOffsetFrames;
			for (int i = 0; i < frames; i++)
			{
				this.ReadInputs();
				this.currentFrame++;
				this.UpdateSkier();
				this.Tick(0.0333, 0.0, true);
			}
			this.initSnapShot();
		}

		/// <summary>
		/// Discards all snapshots and stores the current state as the only one; nothing happens
		/// when there is no list.
		/// </summary>
		public void initSnapShot()
		{
			if (this.snapShotList != null)
			{
				this.snapShotList.Clear();
				snapShot item = default(snapShot);
				item.saveData(this);
				this.snapShotList.Add(item);
				if (Globals.isTrace())
				{
					Globals.trace(LogCat.PHYSICS, "Add physic snapshot " + (this.snapShotList.Count), null);
				}
			}
		}

		/// <summary>
		/// Tries the crash sources in a fixed order and crashes on the first that matches: a ground
		/// hit on body key 1, beam load below -10, the crash map, the obstacle collider (or a
		/// forward raycast when there is none), and finally the race data crash check while active.
		/// </summary>
		private bool CheckCrash()
		{
			if (this.physics.GetGroundHit().BodyRef.Key == 1)
			{
				if (!this.IsInactive())
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: ground obstacle.", null);
				}
				this.CrashSpeed = this.physics.GetLastVelocityDelta().Magnitude();
				this.Crash();
				return true;
			}
			if (this.physics.GetBeamLoad() < -10.0)
			{
				if (!this.IsInactive())
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: backwards driving", null);
				}
				this.CrashSpeed = this.physics.GetLastVelocityDelta().Magnitude();
				// For backwards riding, the board position is zeroed before the crash starts.
				this.physics.SetBoardPosition(Vector3D.Zero);
				this.Crash();
				return true;
			}
			if (this.GetData().CheckCrashMap())
			{
				if (!this.IsInactive())
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: crashmap", null);
				}
				this.CrashSpeed = this.physics.GetLastVelocityDelta().Magnitude();
				this.Crash();
				return true;
			}
			if (this.Obstacles != null)
			{
				if (this.Obstacles.BcN)
				{
					if (!this.IsInactive())
					{
						Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: obstacles", null);
					}
					this.CrashSpeed = this.physics.GetLastVelocityDelta().Magnitude();
					this.Crash();
					return true;
				}
			}
			else
			{
				// Both ends of the ray are raised 0.5 above the board, from the previous position
				// to ahead of the current one along the motion.
				Vector3D heightOffset = new Vector3D(0.0, 0.5, 0.0);
				Vector3D from = this.physics.GetPreviousPosition() + heightOffset;
				double velocity = this.physics.GetLastVelocityDelta().Magnitude();
				Vector3D direction;
				// Below a velocity delta of 1 the direction comes from the board's forward vector,
				// as a near-zero vector would not give a usable direction.
				if (velocity >= 1.0)
				{
					direction = this.physics.GetLastVelocityDelta();
				}
				else
				{
					direction = this.physics.GetBoardForward();
				}
				direction.Normalize();
				// The ray reaches 1 to 5 units past the current position: a velocity of 10 gives
				// factor 0.5 and 3 units; 20 or more gives 5.
				double factor = velocity / 20.0;
				factor = MathUtil.Min(1.0, factor);
				factor = MathUtil.Max(0.0, factor);
				Vector3D to = this.physics.GetCurrentPosition() + direction * (1.0 + 4.0 * factor) + heightOffset;
				// The raycast is bracketed by the same call with "trackColl" set to true and then
				// false.
				this.Session.TrackPhysics().A("trackColl", true);
				JointState hit;
				bool hitFound = this.RaceClock.Raycast(out hit, from, to, true);
				this.Session.TrackPhysics().A("trackColl", false);
				if (hitFound && hit.BodyRef.Key == 1)
				{
					if (!this.IsInactive())
					{
						Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: obstacle", null);
					}
					this.CrashSpeed = this.physics.GetLastVelocityDelta().Magnitude();
					this.Crash();
					return true;
				}
			}
			// This last check records no CrashSpeed and is skipped while already crashed.
			if (!this.IsInactive())
			{
				if (this.GetData().CheckCrashes())
				{
					this.Crash();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Puts the skier into the crash state, starts the crash countdown once per crash and
		/// deactivates the body with the last velocity delta.
		/// </summary>
		private void Crash()
		{
			// At status ordinal 6 or above a crash only hides the ghost, unless the run ended by
			// time bomb, in which case a finishing crash with its own timer is played.
			if ((int)base.GetStatus() >= 6)
			{
				if (!this.finishedByTimeBomb)
				{
					base.HideGhost();
					return;
				}
				base.SetStatus(SkierStatus.CRASHING);
				// The duration comes from the race data progress when positive, otherwise the
				// default of 3 seconds.
				this.FinishCrashTimer = ((this.GetData().GetProgress() <= 0.0) ? this.defaultCrashDuration : this.GetData().GetProgress());
			}
			if (base.GetStatus() != SkierStatus.CRASHING && base.GetStatus() != SkierStatus.FINISHEDCRASH)
			{
				Globals.LogCategoryTrace(LogCat.PHYSICS, "crashing");
				base.SetStatus(SkierStatus.CRASHING);
			}
			// The crash effects, counter increment and timer are only set up when no crash
			// countdown is running, so repeated calls during a crash don't count twice.
			if (this.CrashTimer <= 0.0)
			{
				if (!base.IsInactive())
				{
					EventVibrate item = new EventVibrate();
					this.GetData().Events.Add(item);
					this.RaceSource.FirstRaceData().crashCounter++;
					double respawnTime;
					double respawnAt;
					// TakeRespawn may supply both the crash time and the respawn distance;
					// otherwise the time falls back to progress or the 3-second default and the
					// distance stays unset.
					if (this.GetData().TakeRespawn(out respawnTime, out respawnAt))
					{
						this.CrashTimer = respawnTime;
						this.respawnDistance = respawnAt;
					}
					else
					{
						this.CrashTimer = ((this.GetData().GetProgress() <= 0.0) ? this.defaultCrashDuration : this.GetData().GetProgress());
					}
				}
			}
			base.ChangeActive(true, this.physics.GetLastVelocityDelta());
		}

		/// <summary>
		/// Drops recorded events and positions at the current frame and snapshots after it, walking
		/// from the end and stopping at the first snapshot not after the frame, which relies on the
		/// ascending Frame order.
		/// </summary>
		public void removeData()
		{
			int frame = this.currentFrame;
			this.RaceSource.FirstRaceData().raceData.removeEventsAndPositions(frame);
			for (int i = this.snapShotList.Count - 1; i >= 0; i--)
			{
				if (this.snapShotList[i].Frame > frame)
				{
					this.snapShotList.RemoveAt(i);
					continue;
				}
				break;
			}
		}

		/// <summary>
		/// Restores the snapshot at the given index; out-of-range indices or a missing list do
		/// nothing.
		/// </summary>
		public void gotoSnapShot(int snapShot)
		{
			if (this.snapShotList != null && snapShot >= 0 && snapShot < this.snapShotList.Count)
			{
				if (Globals.isTrace())
				{
					Globals.trace(LogCat.PHYSICS, "gotoSnapShot: " + snapShot + " of: " + this.snapShotList.Count + " at Frame: " + this.snapShotList[snapShot].Frame, null);
				}
				// readData sets currentFrame to the snapshot's frame, so the cursor moves and the
				// clock step count below use the restored frame.
				this.snapShotList[snapShot].readData(this);
				this.IsReplaying = true;
				// Recorded events and positions are moved backward when returning to this or an
				// earlier snapshot, and forward otherwise.
				if (snapShot <= this.currentSnapShot)
				{
					this.RaceSource.FirstRaceData().raceData.moveEventBackward(this.currentFrame);
					this.RaceSource.FirstRaceData().raceData.movePositionBackward(this.currentFrame);
				}
				else
				{
					this.RaceSource.FirstRaceData().raceData.moveEventForward(this.currentFrame);
					this.RaceSource.FirstRaceData().raceData.movePositionForward(this.currentFrame);
				}
				this.currentSnapShot = snapShot;
				this.RaceClock.stepCount = this.currentFrame;
				// The tracks are iterated over a copy of the list and reset after the jump.
				using (List<SkierTracks>.Enumerator enumerator = new List<SkierTracks>(this.Tracks).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						SkierTracks current = enumerator.Current;
						current.Reset(true);
					}
				}
				base.ChangeActive(this.IsInactive(), Vector3D.Zero);
				this.Session.ApplyGhostAlpha();
			}
		}

		/// <summary>
		/// Returns the skier to RACING, activates it and places it on the spline at the given
		/// distance with ride force 10.
		/// </summary>
		public void StartRacing(double startDistance)
		{
			base.SetStatus(SkierStatus.RACING);
			base.ChangeActive(false, Vector3D.Zero);
			this.Session.ApplyGhostAlpha();
			this.CrashSpeed = 0.0;
			// Negative distances are clamped to the track start.
			if (startDistance < 0.0)
			{
				startDistance = 0.0;
			}
			ModeGameRace mode = State.EnsureRoot<ModeGameRace>();
			// Outside the rowdy minimode, a start past the next flag moves back to 20 before it:
			// start 500 with the next flag at 450 gives 430.
			if (mode.CurrentGameMode != GameMode.MINIMODE_ROWDY)
			{
				if (this.GetData().Gates.Count > 0)
				{
					double nextFlag = this.GetData().GetNextFlagTime();
					if (nextFlag > 0.0 && nextFlag < startDistance)
					{
						startDistance = nextFlag - 20.0;
					}
				}
			}
			this.BeamToTrack(startDistance, false);
			this.physics.SetRideForce(10.0);
		}

		/// <summary>
		/// The credit also seeds the board's random generator, so the same credit reproduces the
		/// same physics.
		/// </summary>
		public void SetCredit(int credit)
		{
			this.RaceSource.credit = credit;
			this.physics.SetRandomSeed(credit);
		}

		public void ApplyEffect(SkiSettings settings)
		{
			this.RaceSource.SetSettings(settings);
			this.physics.SetTerrain(settings, this.GetData().SpeedScale);
		}

		public SkierStatus GetSnapShotStatus(int index)
		{
			return this.snapShotList[index].Status;
		}

		/// <summary>
		/// Zeroes the first race data entry's checkpoints, crash count, distance, final time,
		/// maximum jump distance and maximum speed.
		/// </summary>
		private void ResetRaceStats()
		{
			this.RaceSource.FirstRaceData().checkPointList.Clear();
			this.RaceSource.FirstRaceData().crashCounter = 0;
			this.RaceSource.FirstRaceData().distance = 0;
			this.RaceSource.FirstRaceData().finalTime = 0;
			this.RaceSource.FirstRaceData().maxJumpDistance = 0;
			this.RaceSource.FirstRaceData().maxSpeed = 0;
		}

		/// <summary>
		/// Uses the distance from TakeRespawn when one was set, otherwise backs up 20 from the
		/// current distance (300 gives 280), then clears it so it applies to this respawn only.
		/// </summary>
		private void Respawn()
		{
			double restartDistance;
			if (this.respawnDistance >= 0.0)
			{
				restartDistance = this.respawnDistance;
			}
			else
			{
				restartDistance = this.Distance() - this.respawnBacktrack;
			}
			this.respawnDistance = -1.0;
			this.StartRacing(restartDistance);
		}

		/// <summary>
		/// Runs one fixed step: replay cutoff, start sequence, finish control, crash and finish
		/// countdowns, then inputs, physics and the crash and progress checks in this order.
		/// </summary>
		private void StepRace()
		{
			// When a replay has a frame limit and the current frame passes it, the skier is
			// stopped and nothing else runs.
			if (this.RaceSource.FirstRaceData().maxFrameForReplay > 0 && this.currentFrame > this.RaceSource.FirstRaceData().maxFrameForReplay)
			{
				if ((int)base.GetStatus() < 6)
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, "Set Stopped", null);
					base.SetStatus(SkierStatus.STOPPED);
				}
				return;
			}
			// The start animation lasts one step and applies StartDelay as ride force; after 3
			// seconds of race time STARTING turns into RACING.
			if (base.GetStatus() == SkierStatus.STARTANIMATION)
			{
				this.physics.SetRideForce(this.StartDelay);
				base.SetStatus(SkierStatus.STARTING);
			}
			else
			{
				if (base.GetStatus() == SkierStatus.STARTING && this.CurrentTime() > 3.0)
				{
					base.SetStatus(SkierStatus.RACING);
				}
			}
			double step = this.RaceClock.StepDuration;
			if (!this.finishedByTimeBomb && (int)base.GetStatus() >= 7 && !this.IsInactive())
			{
				this.finishRun.Update(step);
			}
			// While a crash countdown is running no physics runs; when it reaches zero the skier
			// respawns on that step.
			if (this.CrashTimer > 0.0)
			{
				this.CrashTimer -= step;
				if (this.CrashTimer <= 0.0)
				{
					this.Respawn();
				}
				return;
			}
			else
			{
				if (this.FinishCrashTimer > 0.0)
				{
					this.FinishCrashTimer -= step;
					if (this.FinishCrashTimer <= 0.0)
					{
						base.HideGhost();
						base.SetStatus(SkierStatus.FINISHEDCRASH);
					}
				}
				// After a finishing crash completes, the skier no longer simulates.
				if (base.GetStatus() == SkierStatus.FINISHEDCRASH)
				{
					return;
				}
				if (this.MissedFlagTimer > 0.0)
				{
					this.MissedFlagTimer -= step;
				}
				if (this.currentFrame < 2)
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
					{
						"step = ",
						this.currentFrame,
						"pos = ",
						this.physics.GetCurrentPosition()
					}), null);
				}
				// Inputs and air friction must be set before StepPhysics, since it reads them; the
				// edge limit is taken from the race data score.
				this.ApplyInputs();
				this.UpdateAirFriction();
				this.physics.edgeLimit = this.GetData().SampleScore();
				this.Session.TrackPhysics().A("obstacleColl", true);
				this.physics.StepPhysics();
				this.Session.TrackPhysics().A("obstacleColl", false);
				if (this.currentFrame < 2)
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
					{
						"step = ",
						this.currentFrame,
						"pos = ",
						this.physics.GetCurrentPosition()
					}), null);
				}
				// The obstacle collider is moved to the new board pose after the step, so the next
				// CheckCrash tests the current position.
				if (this.Obstacles != null)
				{
					this.Obstacles.BcM.SetPose(this.physics.GetCurrentPosition(), this.physics.GetBoardOrientation());
					this.Obstacles.g();
					this.Session.TrackPhysics().A("trackColl", true);
					this.RaceClock.OnObjectAdded(this.Obstacles);
					this.Session.TrackPhysics().A("trackColl", false);
				}
				// A step that ends without ground contact counts as a crash.
				if (!this.physics.hasCollision)
				{
					if (!this.IsInactive())
					{
						Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: missing ground", null);
					}
					this.Crash();
					return;
				}
				if (this.CheckCrash())
				{
					return;
				}
				// Progress, flags and stats only update while the base reports the skier active.
				if (base.IsInactive())
				{
					return;
				}
				this.GetData().Update();
				if (this.GetData().GetCrashed())
				{
					this.Crash();
					return;
				}
				if (this.GetData().GetFinished())
				{
					this.MissedFlagTimer = 1.5;
				}
				if (this.GetData().GetSkipped())
				{
					this.physics.SetTerrain(this.GetData().Config, this.GetData().SpeedScale);
				}
				// When flags are pending, the board position is set to InitialPosition, or to the
				// board's projected forward direction scaled to InitialPosition's length when
				// InitialPosition is longer than the last velocity delta.
				if (this.GetData().GetFlagsPending())
				{
					Vector3D push;
					if (this.GetData().InitialPosition.SqrMagnitude() > this.physics.GetLastVelocityDelta().SqrMagnitude())
					{
						push = this.physics.GetProjectedForward();
						push.Normalize();
						push *= this.GetData().InitialPosition.Magnitude();
					}
					else
					{
						push = this.GetData().InitialPosition;
					}
					this.physics.SetBoardPosition(push);
				}
				this.UpdateStats();
				return;
			}
		}

		/// <summary>
		/// Updates distance and jumps, finishes the run when the race data reports done, and keeps
		/// maxima as values scaled by 1000 and truncated.
		/// </summary>
		private void UpdateStats()
		{
			this.UpdateDistance();
			this.GetData().UpdateJumps();
			if (this.GetData().GetDone())
			{
				this.FinishRun(this.GetData().GetStarted());
			}
			// A landing is the first grounded step after an airborne one; a forward speed of
			// 12.3456 is stored as 12345.
			if (!this.physics.IsAirborne() && this.physics.WasAirborne())
			{
				int jumpDistance = (int)(this.physics.GetForwardSpeed() * 1000.0);
				if (jumpDistance > this.RaceSource.FirstRaceData().maxJumpDistance)
				{
					this.RaceSource.FirstRaceData().maxJumpDistance = jumpDistance;
				}
			}
			int speed = (int)(this.physics.GetNormalLoad() * 1000.0);
			if (speed > this.RaceSource.FirstRaceData().maxSpeed)
			{
				this.RaceSource.FirstRaceData().maxSpeed = speed;
			}
		}

		private void UpdateDistance()
		{
			// The old distance is saved as the offset before the new one is sampled, so offset
			// trails distance by one step.
			this.SetOffset(this.Distance());
			this.SetDistance(this.GetData().ComputeSpeedSample());
			this.RaceSource.FirstRaceData().distance = (int)this.Distance();
		}

		/// <summary>
		/// Advances through the air friction entries as distance passes each entry's Position and
		/// applies the current entry's friction, or 1.0 before the first one is reached.
		/// </summary>
		private void UpdateAirFriction()
		{
			double friction = 1.0;
			this.currentAirFriction = null;
			if (this.airFrictions != null)
			{
				if (this.airFrictionIndex >= 0)
				{
					this.currentAirFriction = this.airFrictions[this.airFrictionIndex];
				}
				if (this.airFrictionIndex + 1 < this.airFrictions.Length)
				{
					XmlAppTrackAirfriction xmlAppTrackAirfriction = this.airFrictions[this.airFrictionIndex + 1];
					if (xmlAppTrackAirfriction != null && this.Distance() >= xmlAppTrackAirfriction.Position)
					{
						this.currentAirFriction = xmlAppTrackAirfriction;
						this.airFrictionIndex++;
					}
				}
				if (this.currentAirFriction != null)
				{
					friction = this.currentAirFriction.Friction;
				}
			}
			if (this.airFrictions != null && this.currentAirFriction != null)
			{
				if (this.airFrictionIndex + 1 < this.airFrictions.Length)
				{
					XmlAppTrackAirfriction xmlAppTrackAirfriction2 = this.airFrictions[this.airFrictionIndex + 1];
					if (xmlAppTrackAirfriction2 != null && this.Distance() >= xmlAppTrackAirfriction2.Position)
					{
						this.currentAirFriction = xmlAppTrackAirfriction2;
						this.airFrictionIndex++;
					}
				}
				friction = this.currentAirFriction.Friction;
			}
			// Friction is rounded down to three decimals: 0.98765 becomes 0.987.
			this.physics.globalFriction = MathUtil.Floor(friction * 1000.0) / 1000.0;
			if (this.currentFrame <= 2)
			{
				Globals.TraceCategoryMessage(LogCat.PHYSICS, string.Concat(new object[]
				{
					"sL = ",
					this.airFrictionIndex,
					" this.k() = ",
					this.Distance(),
					" num = ",
					friction,
					" Os = ",
					this.physics.globalFriction
				}), null);
				if (this.airFrictions != null)
				{
					Globals.TraceCategoryMessage(LogCat.PHYSICS, "length sl = " + this.airFrictions.Length, null);
					if (this.currentAirFriction != null)
					{
						Globals.TraceCategoryMessage(LogCat.PHYSICS, this.currentAirFriction.Friction + " / " + this.currentAirFriction.Position, null);
					}
				}
			}
		}

		/// <summary>
		/// Copies the player inputs into the board and then overrides them for the start sequence
		/// and the missed-flag penalty.
		/// </summary>
		private void ApplyInputs()
		{
			this.physics.tiltInput = this.BrakeInput;
			this.physics.slipFriction = this.LeftRightInput;
			this.physics.overrideFriction = this.DigitalLeftRightInput;
			this.physics.groundContactTime = this.JumpPressure;
			if (this.extraTrace)
			{
				// The values are logged as raw bit patterns in hex, so runs can be compared
				// exactly.
				Globals.TraceMessage(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits(this.BrakeInput), BitConverter.DoubleToInt64Bits(this.LeftRightInput)), null);
			}
			// Race time up to 1 second forces the throttle to 0, between 1 and 3 seconds forces
			// full throttle while active, and steering is zeroed for the whole first 3 seconds.
			bool noAccel = this.CurrentTime() <= 1.0;
			bool doAccel = this.CurrentTime() > 1.0 && this.CurrentTime() <= 3.0 && !this.IsInactive();
			if (this.CurrentTime() <= 3.0)
			{
				this.physics.slipFriction = 0.0;
				this.physics.overrideFriction = 0.0;
			}
			if (noAccel)
			{
				this.physics.tiltInput = 0.0;
			}
			else
			{
				if (doAccel)
				{
					this.physics.tiltInput = 1.0;
				}
			}
			if (this.MissedFlagTimer > 0.0)
			{
				this.physics.tiltInput = -0.5;
			}
			if (this.extraTrace)
			{
				Globals.TraceMessage(string.Format("mPhysicsManager.Time={0,16:X}", BitConverter.DoubleToInt64Bits(this.CurrentTime())), null);
				Globals.TraceMessage("noAccel=" + noAccel + " doAccel=" + doAccel, null);
				Globals.TraceMessage(string.Format("mTimeoutMissedFlag={0,16:X}", BitConverter.DoubleToInt64Bits(this.MissedFlagTimer)), null);
				Globals.TraceMessage(string.Format("InputThrottle={0,16:X} InputSteerAnalog={1,16:X}", BitConverter.DoubleToInt64Bits(this.physics.tiltInput), BitConverter.DoubleToInt64Bits(this.physics.slipFriction)), null);
			}
			// An input of exactly 1.0 places the board back before the current checkpoint through
			// OnSetup.
			if (this.UnusedInput == 1.0)
			{
				this.OnSetup();
			}
		}

		/// <summary>
		/// Pushes the board and head poses into the four interpolators each step, or sets them
		/// directly without history when reset is true.
		/// </summary>
		private void UpdateTrailPaths(bool reset = false)
		{
			Vector3D direction;
			// The motion direction is used only at an absolute beam load above 10 and a squared
			// velocity delta above 15; otherwise the board's forward vector is used.
			if (MathUtil.Abs(this.physics.GetBeamLoad()) > 10.0 && this.physics.GetLastVelocityDelta().SqrMagnitude() > 15.0)
			{
				direction = this.physics.GetLastVelocityDelta();
			}
			else
			{
				direction = this.physics.GetBoardForward();
			}
			Vector3D lookDirection = direction;
			Quaternion lookRotation = Quaternion.LookRotation(lookDirection.ToVector3());
			float upright = (this.SkierPhysics2 == null) ? 0.5f : this.SkierPhysics2.GetUpright();
			// Head height blends from 1.6 when upright is 0 to 1.1 when upright is 1; without an
			// animator upright is 0.5, giving 1.35.
			this.CameraHeight = Mathf.Lerp(1.6f, 1.1f, upright);
			Vector3D heightOffset = new Vector3D(0.0, (double)this.CameraHeight, 0.0);
			Vector3D headPosition = this.physics.GetCurrentPosition() + heightOffset;
			if (reset)
			{
				this.RagdollConfig.SetPosition(this.physics.GetCurrentPosition());
				this.RagdollConfig.SetRotation(this.physics.GetBoardOrientation());
				this.LeftTrailPath.SetPosition(headPosition);
				this.LeftTrailPath.SetRotation(this.physics.GetBoardOrientation());
				this.RightTrailPath.SetPosition(this.physics.GetCurrentPosition());
				this.RightTrailPath.SetRotation(this.physics.GetBoardOrientation());
				// The center path sits 1.1 below the head point.
				headPosition.Y -= 1.100000023841858;
				this.CenterTrailPath.SetPosition(headPosition);
				this.CenterTrailPath.SetRotation(this.physics.GetBoardOrientation());
				return;
			}
			this.RagdollConfig.PushPose(this.physics.GetCurrentPosition(), this.physics.GetBoardOrientation());
			this.LeftTrailPath.PushPose(headPosition, new DoubleQuaternion(lookRotation));
			this.RightTrailPath.PushPose(this.physics.GetCurrentPosition(), this.physics.GetBoardOrientation());
			headPosition.Y -= 1.100000023841858;
			this.CenterTrailPath.PushPose(headPosition, this.physics.GetBoardOrientation());
		}

		private void UpdateRacingLineTime(double time)
		{
			if (this.RacingLineRenderer != null)
			{
				this.RacingLineRenderer.UpdateEndpoints((float)time);
			}
		}

		/// <summary>
		/// Per track, pauses drawing while airborne, slower than 10 or crashed, and otherwise sets
		/// the left and right alpha from turn rate and vertical motion.
		/// </summary>
		private void UpdateTracks(bool applyGhostOffset)
		{
			using (List<SkierTracks>.Enumerator enumerator = new List<SkierTracks>(this.Tracks).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					SkierTracks current = enumerator.Current;
					bool paused = current.Paused;
					if (this.physics.IsAirborne() || this.Speed() < 10.0 || this.IsInactive())
					{
						// On the first airborne step the newest segments are trimmed by 4.
						if (this.physics.IsAirborne() && !this.physics.WasAirborne())
						{
							current.TrimNewestSegments(4f);
						}
						current.Paused = true;
					}
					else
					{
						// A track resuming after a pause starts a new stripe.
						if (paused)
						{
							current.AddStripe(false, false);
						}
						current.Paused = false;
						// Vertical speed and height are averaged with the previous values before
						// comparing; the fade only applies when the averaged speed exceeds the
						// averaged height.
						float turn = (float)(this.physics.GetAngularSpeed() * 5.0);
						float verticalSpeed = (float)((this.previousVerticalSpeed + this.GetVerticalSpeed()) * 0.5);
						float height = (float)((this.previousHeight + this.GetHeightAboveGround()) * 0.5);
						this.previousVerticalSpeed = this.GetVerticalSpeed();
						this.previousHeight = this.GetHeightAboveGround();
						float fade = 0f;
						if (Mathf.Abs(verticalSpeed) > Mathf.Abs(height))
						{
							fade = Mathf.Abs(verticalSpeed - height) / 5f;
						}
						float alphaRight = Mathf.Max(0f, 1f - Mathf.Clamp01(turn) - fade);
						float alphaLeft = Mathf.Max(0f, 1f - Mathf.Clamp01(-turn) - fade);
						float maxAlpha = 0.5f;
						// Both alphas are scaled so their sum is at most 0.5: turn 0.4 without
						// fade gives 0.6 and 1.0, scale 0.3125, and alphas 0.1875 and 0.3125.
						float scale = 1f / Mathf.Max(1f, alphaRight + alphaLeft) * maxAlpha;
						alphaRight *= scale;
						alphaLeft *= scale;
						current.AlphaRight = alphaRight;
						current.AlphaLeft = alphaLeft;
						if (applyGhostOffset)
						{
							current.doGhostOffset();
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the board physics, snow spray, snapshot list and finish controller, and decides
		/// whether this skier records or replays.
		/// </summary>
		public SkierPhysics(string name, string modelName, PhysicsManager physicsManager, GhostData ghost, Weather weather, RaceController controller, GameRaceWorld world, bool isGhost, bool isOnlyLine, XmlAppTrackAirfriction[] airFrictions, bool reserved = false, double startDelay = 5.0) : base(name, modelName, physicsManager, ghost, weather, controller, world, isGhost, isOnlyLine)
		{
			this.StartDelay = startDelay;
			if (this.StartDelay <= 0.0)
			{
				this.StartDelay = 5.0;
			}
			this.GetData().SetWorld(this);
			this.physics = new BoardPhysics(physicsManager, weather, 0);
			this.physics.SetTerrain(ghost.GetSettings(), this.GetData().SpeedScale);
			this.Trail = new SkierSnowSpray(this, this.physics, this.Weather);
			this.snapShotList = new List<snapShot>();
			// The configured span is clamped to 1 to 1000 and divided by the 0.0333 step: 5 gives
			// about 150 steps between snapshots.
			this.snapShotInterval = (int)(Mathf.Clamp(((XmlGameUserConfig)(State.EnsureRoot<UserConfigManager>().Config)).SnapShotInterval, 1f, 1000f) / 0.0333f);
			// A skier with no recorded positions is treated as live and records them.
			if (this.RaceSource.FirstRaceData().raceData.positionCount() == 0)
			{
				this.isLiveSkier = true;
			}
			this.ResetRaceStats();
			this.airFrictions = airFrictions;
			this.airFrictionIndex = -1;
			this.finishRun = new FinishRunController(this.RaceClock, this, this.physics);
			// The finish line and end trajectories are taken for this skier's lane index.
			this.finishRun.finishLine = this.Session.FinishCurves.GetCheckpoint(ghost.FirstRaceData().laneIdx);
			this.finishRun.trajectories = this.Session.EndPositions.GetCurves(ghost.FirstRaceData().laneIdx);
		}

		public bool OwnsPhysics(BoardPhysics other)
		{
			return other != null && this.physics == other;
		}

		public void Teleport(Vector3D position, DoubleQuaternion rotation, bool resetVelocity = false)
		{
			this.physics.BeamTo(position, rotation, resetVelocity);
			this.RagdollConfig.SetPosition(this.physics.GetCurrentPosition());
			this.RagdollConfig.SetRotation(rotation);
		}

		public void BeamToStart()
		{
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "SkierPhysics.BeamToStart", null);
			this.BeamToTrack(this.Session.SplineStartPos, true);
		}

		/// <summary>
		/// Places the board on the spline at the given distance, with both distance and offset set
		/// to it and the orientation built from the tangent flattened to the horizontal.
		/// </summary>
		public void BeamToTrack(double splineDistance, bool resetVelocity = false)
		{
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "SkierPhysic.BeamToTrack, splinedistance = " + splineDistance, null);
			this.SetDistance(splineDistance);
			this.SetOffset(splineDistance);
			Vector3D splinePosition = this.Spline.GetPosition(this.Distance());
			// The height is zeroed here and only the horizontal spline position is passed to
			// BeamTo.
			splinePosition.Y = 0.0;
			Globals.TraceCategoryMessage(LogCat.PHYSICS, "SkierPhysic.BeamToTrack, splinepos (y=0) = " + splinePosition, null);
			double param = this.Spline.GetParamFromLength(this.Distance());
			Vector3D tangent;
			this.Spline.TryGetFrame(out tangent, param);
			Vector3D forward = tangent;
			forward.Y = 0.0;
			forward.Normalize();
			// Right is up crossed with the flattened forward and up is forward crossed with right,
			// giving an upright frame facing along the track.
			Vector3D right = Vector3D.Cross(Vector3D.UnitY, forward);
			Vector3D up = Vector3D.Cross(forward, right);
			Vector3D look = forward;
			right.Normalize();
			up.Normalize();
			look.Normalize();
			Geometry.Matrix3 orientation = new Geometry.Matrix3(ref right, ref up, ref look, false);
			// The load is read before BeamTo, so the board keeps its magnitude along the spline
			// tangent after the move.
			double load = this.physics.GetNormalLoad();
			this.physics.BeamTo(splinePosition, DoubleQuaternion.FromRotationMatrix(orientation), resetVelocity);
			this.physics.SetBoardPosition(tangent * load);
			// The missed-flag penalty is cleared and the trail interpolators are reset so no
			// history blends across the jump.
			this.MissedFlagTimer = 0.0;
			this.UpdateTrailPaths(true);
		}

		public void BeamToDistance(double splineDistance, bool resetVelocity = false)
		{
			this.BeamToTrack(splineDistance, resetVelocity);
		}

		/// <summary>
		/// Stops the skier, records whether the best result was reached and sets FINISHED unless
		/// the status ordinal is already 7 or more; a time-bomb finish also crashes.
		/// </summary>
		private void FinishRun(bool isTimeBomb)
		{
			this.ForceStopped = true;
			this.finishRun.resultFlag = (this.GetData().FinishedBest == 1);
			this.finishedByTimeBomb = isTimeBomb;
			if ((int)base.GetStatus() < 7)
			{
				base.SetStatus(SkierStatus.FINISHED);
			}
			if (isTimeBomb)
			{
				this.Crash();
			}
		}
	}
}
