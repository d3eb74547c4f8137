/*
 * Drives one ski race run against a skier physics world. It tracks gate results, checkpoint
 * crossings, crashes, respawns and recorded input, and it appends gameplay events to Events.
 * CreateRun builds the controller class for a game mode, attaches the frame clock, race record and
 * replay flag, then calls OnInitialize. World is assigned only through SetWorld in this class, so
 * it must be set before Update or any check runs. Each step, Update tests the current gate, counts
 * down a pending respawn and records the time, while UpdateJumps handles checkpoints and jump
 * events; RunSnapshot copies the run state out and back.
 */
namespace RaceControls
{
	using App.Serialization;
	using UnityEngine;
	using Geometry;
	using Skiing;
	using Magic.Game.Common.User;
	using System.Collections.Generic;
	using Appearances;
	using Physics;
	using Core;

	public class RaceController
	{
		public enum RunPhase
		{
			Waiting,
			Running
		}

		public enum ResultKind
		{
			None,
			Standard,
			TimeAttack = 0
		}

		/// <summary>
		/// Holds a copy of the run state; as a nested type it can read and write the controller's
		/// private respawn fields. saveData and readData copy the same seventeen fields in opposite
		/// directions, so a field added to one must be added to the other.
		/// </summary>
		public class RunSnapshot
		{
			public bool SavedCrashed;

			public bool SavedDone;

			public int SavedSprungDruecken;

			public int SavedLinksRechts;

			public int SavedHockeBremse;

			protected int SavedBestFinishTime;

			protected int SavedFlagIndex;

			protected int SavedPreCheckpointIndex;

			public int SavedFinishedBest;

			public int SavedActionArcade;

			public int SavedReservedInput;

			public int SavedLinksRechtsDigital;

			public int SavedPassedFlags;

			protected int SavedCheckpointIndex;

			protected int SavedGateWindowStart;

			protected double SavedRespawnPosition;

			protected double SavedRespawnTimer;

			public RunSnapshot()
			{
			}

			/// <summary>
			/// Restores through the protected setters, which only assign fields, so no events,
			/// logging or respawn scheduling happen here.
			/// </summary>
			public virtual void readData(RaceController A_1)
			{
				A_1.SetCrashed(this.SavedCrashed);
				A_1.actionArcade = this.SavedActionArcade;
				A_1.sprungDruecken = this.SavedSprungDruecken;
				A_1.notUsedNx = this.SavedReservedInput;
				A_1.linksRechts = this.SavedLinksRechts;
				A_1.linksRechtsDigital = this.SavedLinksRechtsDigital;
				A_1.hockeBremse = this.SavedHockeBremse;
				A_1.FinishedBest = this.SavedFinishedBest;
				A_1.SetDone(this.SavedDone);
				A_1.SetPassedFlagCount(this.SavedPassedFlags);
				A_1.BestFinishTime = this.SavedBestFinishTime;
				A_1.CheckpointIndex = this.SavedCheckpointIndex;
				A_1.FlagIndex = this.SavedFlagIndex;
				A_1.GateWindowStart = this.SavedGateWindowStart;
				A_1.PreCheckpointIndex = this.SavedPreCheckpointIndex;
				A_1.respawnPosition = this.SavedRespawnPosition;
				A_1.respawnTimer = this.SavedRespawnTimer;
			}

			public virtual void saveData(RaceController A_1)
			{
				this.SavedCrashed = A_1.GetCrashed();
				this.SavedActionArcade = A_1.actionArcade;
				this.SavedSprungDruecken = A_1.sprungDruecken;
				this.SavedReservedInput = A_1.notUsedNx;
				this.SavedLinksRechts = A_1.linksRechts;
				this.SavedLinksRechtsDigital = A_1.linksRechtsDigital;
				this.SavedHockeBremse = A_1.hockeBremse;
				this.SavedFinishedBest = A_1.FinishedBest;
				this.SavedDone = A_1.GetDone();
				this.SavedPassedFlags = A_1.GetPassedFlagCount();
				this.SavedBestFinishTime = A_1.BestFinishTime;
				this.SavedCheckpointIndex = A_1.CheckpointIndex;
				this.SavedFlagIndex = A_1.FlagIndex;
				this.SavedGateWindowStart = A_1.GateWindowStart;
				this.SavedPreCheckpointIndex = A_1.PreCheckpointIndex;
				this.SavedRespawnPosition = A_1.respawnPosition;
				this.SavedRespawnTimer = A_1.respawnTimer;
			}
		}

		protected const int LookaheadCount = 10;

		protected const int LookaheadLimit = 100;

		/// <summary>
		/// Checkpoint positions along the track, compared against World.Distance(); passing the
		/// last entry finishes the run.
		/// </summary>
		public List<double> CheckpointTimes;

		/// <summary>
		/// Receives checkpoint and jump events; this class never clears the list.
		/// </summary>
		public List<EventBase> Events = new List<EventBase>();

		/// <summary>
		/// When set, CheckCrashMap samples its alpha at the skier position.
		/// </summary>
		public FeatureMap CrashMap;

		/// <summary>
		/// Set to 1 on the final checkpoint when the run is no slower than the best recorded time,
		/// else 0.
		/// </summary>
		public int FinishedBest;

		public double SpeedScale = 1.0;

		public List<SplineCurve> TrackSegments;

		public List<TrackSegment> Gates;

		public FeatureMap ScoreMap;

		/// <summary>
		/// These input fields are filled from the recorded stream by ReadInputEvents and zeroed by
		/// ResetInputs at the finish; notUsedNx is only copied by RunSnapshot.
		/// </summary>
		public int actionArcade;

		public int sprungDruecken;

		public int notUsedNx;

		public int linksRechts;

		public int linksRechtsDigital;

		public int hockeBremse;

		public double LastTime;

		public SkiSettings Config = new SkiSettings();

		public Vector3D InitialPosition = Vector3D.Zero;

		/// <summary>
		/// Fastest positive recorded final time in milliseconds, or 0 when none exists.
		/// </summary>
		protected int BestFinishTime;

		/// <summary>
		/// Next checkpoint to pass; reaching CheckpointTimes.Count means the run is done.
		/// </summary>
		protected int CheckpointIndex;

		protected int FlagIndex;

		/// <summary>
		/// First of the two gates that CheckGateWindowCrashes tests; it slides with the skier's
		/// distance.
		/// </summary>
		protected int GateWindowStart;

		/// <summary>
		/// Next checkpoint whose advance event, fired 100 units early, has not yet been emitted.
		/// </summary>
		protected int PreCheckpointIndex;

		protected bool IsReplay;

		protected bool Initialized;

		/// <summary>
		/// Track distance StartRacing resumes from, 20 units behind where the miss was handled.
		/// </summary>
		private double respawnPosition;

		/// <summary>
		/// Time left until a pending respawn, in FrameClock.StepDuration units; above zero it also
		/// suspends gate testing in Update.
		/// </summary>
		private double respawnTimer;

		protected bool RespawnCancelled;

		protected PhysicsManager FrameClock;

		protected RaceInfo RaceRecord;

		protected global::Skiing.SkierPhysics World;

		/// <summary>
		/// Minimum crash-map alpha the skier must stand on; anything lower, or a failed sample,
		/// counts as a crash.
		/// </summary>
		protected double CrashLimit = 1.0;

		protected RunPhase RunMode;

		private double progress;

		private bool crashed;

		private bool started;

		private bool done;

		private bool paused;

		private bool finished;

		private bool flagEvent;

		private int passedFlagCount;

		private bool skipped;

		private bool flagsPending;

		[global::System.Runtime.CompilerServices.SpecialName]
		public double GetProgress()
		{
			return this.progress;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetProgress(double A_1)
		{
			this.progress = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetCrashed()
		{
			return this.crashed;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetCrashed(bool A_1)
		{
			this.crashed = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public int GetCheckpointIndex()
		{
			return this.CheckpointIndex;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public double GetCurrentCheckpointTime()
		{
			return this.CheckpointTimes[this.CheckpointIndex];
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public int GetFlagIndex()
		{
			return this.FlagIndex;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public int GetPreCheckpointIndex()
		{
			return this.PreCheckpointIndex;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetStarted()
		{
			return this.started;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetStarted(bool A_1)
		{
			this.started = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetDone()
		{
			return this.done;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetDone(bool A_1)
		{
			this.done = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetPaused()
		{
			return this.paused;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetPaused(bool A_1)
		{
			this.paused = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetFinished()
		{
			return this.finished;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetFinished(bool A_1)
		{
			this.finished = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetFlagEvent()
		{
			return this.flagEvent;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetFlagEvent(bool A_1)
		{
			this.flagEvent = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public int GetPassedFlagCount()
		{
			return this.passedFlagCount;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetPassedFlagCount(int A_1)
		{
			this.passedFlagCount = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetSkipped()
		{
			return this.skipped;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetSkipped(bool A_1)
		{
			this.skipped = A_1;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public RunPhase GetRunMode()
		{
			return this.RunMode;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public void SetRunMode(RunPhase A_1)
		{
			this.EnterMode(A_1);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public bool GetFlagsPending()
		{
			return this.flagsPending;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		protected void SetFlagsPending(bool A_1)
		{
			this.flagsPending = A_1;
		}

		public virtual bool CheckCrashes()
		{
			return this.CheckGateWindowCrashes();
		}

		public bool CheckCrashMap()
		{
			if (this.CrashMap != null)
			{
				var colour = default(Color);
				bool flag = this.CrashMap.TrySample(this.World.GetCurrentPosition(), out colour, false);
				// Example: alpha 0.8 with the default limit 1.0 is a crash, as is any failed
				// sample, while alpha 1.0 is not. The crash is logged only while the world is
				// active, but crashed is set either way.
				if (!flag || !((double)colour.a >= this.CrashLimit))
				{
					if (!this.World.IsInactive())
					{
						global::Core.Globals.TraceCategoryMessage(LogCat.PHYSICS, "CrashMap value: " + colour.a + " limit: " + this.CrashLimit + " worked: " + flag, null);
					}
					this.SetCrashed(true);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// A missed gate sets finished, so the first step afterwards schedules a respawn 20 units
		/// back with a timer of 1.0. It also steps FlagIndex back, undoing the advance made on the
		/// miss so the same gate is tested again. The timer then drops by StepDuration each step
		/// (50 steps at 0.02), and StartRacing runs when it reaches zero unless CancelRespawn was
		/// called.
		/// </summary>
		protected virtual void UpdateRespawn()
		{
			if (this.GetFinished() && this.respawnTimer <= 0.0)
			{
				this.respawnPosition = this.World.Distance() - 20.0;
				this.respawnTimer = 1.0;
				this.FlagIndex--;
			}
			if (this.respawnTimer > 0.0)
			{
				double num = this.FrameClock.StepDuration;
				this.respawnTimer -= num;
				if (this.respawnTimer <= 0.0 && !this.RespawnCancelled)
				{
					this.World.StartRacing(this.respawnPosition);
				}
			}
		}

		/// <summary>
		/// Picks the controller class for the game mode; extreme and any unlisted mode get the base
		/// class, and only time attack receives A_1.
		/// </summary>
		public static RaceController CreateForMode(GameMode A_0, string A_1, SplineCurve A_2)
		{
			switch (A_0)
			{
			case GameMode.MINIMODE_EXTREME:
				return new RaceController();
			case GameMode.MINIMODE_EXTREMEICE:
				return new SkierSpeedLimiter();
			case GameMode.MINIMODE_ROWDY:
				return new SkierPhysics();
			case GameMode.MINIMODE_TIMEATTACK:
				return new TimeAttackGame(A_1);
			default:
				return new RaceController();
			}
		}

		public static RaceController CreateRun(GameMode A_0, PhysicsManager A_1, RaceInfo A_2, bool A_3, string A_4, SplineCurve A_5)
		{
			var t = RaceController.CreateForMode(A_0, A_4, A_5);
			t.FrameClock = A_1;
			t.RaceRecord = A_2;
			t.IsReplay = A_3;
			// The clock, record and replay flag are assigned before OnInitialize so overrides can
			// read them.
			t.OnInitialize();
			return t;
		}

		public virtual RunSnapshot CreateSnapshot()
		{
			return new RunSnapshot();
		}

		public virtual ResultKind GetResultKind()
		{
			return ResultKind.Standard;
		}

		public void CancelRespawn()
		{
			this.RespawnCancelled = true;
		}

		public void Prepare()
		{
		}

		public virtual void OnRunStart()
		{
		}

		/// <summary>
		/// The best time is computed only on the first reset, because Initialized is never cleared
		/// here. Every reset then clears the run flags and applies the recorded input for the
		/// current frame.
		/// </summary>
		public virtual void ResetRun()
		{
			if (!this.Initialized)
			{
				this.Initialized = true;
				this.ComputeBestTime();
			}
			this.SetCrashed(false);
			this.SetFinished(false);
			this.SetPaused(false);
			this.SetFlagEvent(false);
			this.SetDone(false);
			this.SetSkipped(false);
			this.SetFlagsPending(false);
			this.ReadInputEvents();
		}

		/// <summary>
		/// Takes the smallest positive final time from the first race of each recorded skier,
		/// skipping zero or negative times. Example: 0, 61000 and 59500 give 59500; if none is
		/// positive, the int.MaxValue sentinel survives and the best stays 0.
		/// </summary>
		protected virtual void ComputeBestTime()
		{
			this.BestFinishTime = 0;
			int num = 2147483647;
			foreach (RaceInfo.SkierData current in this.RaceRecord.skierDataList)
			{
				int finalTime = current.data.raceData[0].finalTime;
				if (finalTime > 0 && finalTime < num)
				{
					num = finalTime;
				}
			}
			if (num < 2147483647)
			{
				this.BestFinishTime = num;
			}
		}

		/// <summary>
		/// Returns the score map alpha at the skier, or -1 when there is no map or the sample
		/// fails.
		/// </summary>
		public virtual double SampleScore()
		{
			if (this.ScoreMap == null)
			{
				return -1.0;
			}
			var colour = default(Color);
			if (!this.ScoreMap.TrySample(this.World.GetCurrentPosition(), out colour, true))
			{
				return -1.0;
			}
			return (double)colour.a;
		}

		/// <summary>
		/// Hands out a pending respawn's remaining time and position and zeroes the timer, which
		/// stops UpdateRespawn from counting it down or calling StartRacing for it. It returns
		/// false with both outputs 0 when no respawn is pending.
		/// </summary>
		public bool TakeRespawn(out double A_1, out double A_2)
		{
			A_1 = 0.0;
			A_2 = 0.0;
			if (this.respawnTimer > 0.0)
			{
				A_1 = this.respawnTimer;
				A_2 = this.respawnPosition;
				this.respawnTimer = 0.0;
				return true;
			}
			return false;
		}

		protected virtual void OnInitialize()
		{
		}

		/// <summary>
		/// Passes only if every gate was passed; a missed gate advances FlagIndex but not the
		/// passed count.
		/// </summary>
		public virtual bool ValidateFlags()
		{
			global::Core.Globals.LogCategoryTrace(LogCat.GAMEPLAY, "flag pair count: " + this.Gates.Count);
			global::Core.Globals.LogCategoryTrace(LogCat.GAMEPLAY, "passed flag count: " + this.GetPassedFlagCount());
			return this.Gates.Count == this.GetPassedFlagCount();
		}

		/// <summary>
		/// Interpolates the crossing time within the step: the checkpoint's share of the way from
		/// World.Offset() to the current distance scales StepDuration. Example: checkpoint 500,
		/// offset 495 and distance 505 give 0.5; with time 30.0 and step 0.02 the event time is
		/// 30.01 s, stored as 30010 ms. Returns true so UpdateJumps can pass several checkpoints in
		/// one step.
		/// </summary>
		protected virtual bool TryPassCheckpoint()
		{
			double num = this.CheckpointTimes[this.CheckpointIndex];
			if (this.World.Distance() >= num)
			{
				double num2 = this.World.CurrentTime();
				double num3 = (num - this.World.Offset()) / (this.World.Distance() - this.World.Offset());
				double num4 = num2 + this.FrameClock.StepDuration * num3;
				int time = (int)(num4 * 1000.0);
				EventCheckPoint item = new EventCheckPoint(this.CheckpointIndex, time, false);
				this.Events.Add(item);
				this.World.RaceSource.FirstRaceData().checkPointList.Add((int)(num4 * 1000.0));
				this.CheckpointIndex++;
				if (this.CheckpointIndex >= this.CheckpointTimes.Count)
				{
					global::Core.Globals.LogCategoryTrace(LogCat.PHYSICS, "Finish, finaltime = " + time);
					this.World.RaceSource.FirstRaceData().finalTime = time;
					// With no best time any finish counts as best; otherwise the best minus the
					// total final time must not be negative, e.g. 59500 - 59000 = 500 gives
					// FinishedBest 1.
					bool flag = this.BestFinishTime == 0 || this.BestFinishTime - this.World.RaceSource.TotalFinalTime() >= 0;
					this.FinishedBest = ((!flag) ? 0 : 1);
					// Inputs are zeroed and done is set, so UpdateJumps returns early from now on.
					this.ResetInputs();
					this.SetDone(true);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Emits one advance event per checkpoint once the skier is within 100 units of it, e.g. at
		/// distance 400 for a checkpoint at 500. The event carries CheckpointIndex rather than
		/// PreCheckpointIndex, a time of 0 and the advance marker true.
		/// </summary>
		protected virtual void TryPreCheckpoint()
		{
			if (this.PreCheckpointIndex < this.CheckpointTimes.Count || this.PreCheckpointIndex <= this.CheckpointIndex)
			{
				double num = this.CheckpointTimes[this.PreCheckpointIndex];
				num -= 100.0;
				if (this.World.Distance() >= num)
				{
					EventCheckPoint item = new EventCheckPoint(this.CheckpointIndex, 0, true);
					this.Events.Add(item);
					this.PreCheckpointIndex++;
				}
			}
		}

		/// <summary>
		/// Applies every recorded event for the current frame: type 0 sets linksRechts, 1
		/// hockeBremse, 2 sprungDruecken, 4 linksRechtsDigital and 5 actionArcade. Type 3 and
		/// unknown types are consumed but ignored. The loop ends when the stream's next event
		/// belongs to a later frame.
		/// </summary>
		protected virtual void ReadInputEvents()
		{
			int num;
			int num2;
			while (this.World.RaceSource.FirstRaceData().raceData.readEvent(this.World.GetCurrentFrame(), out num, out num2))
			{
				switch (num)
				{
				case 0:
					this.linksRechts = num2;
					break;
				case 1:
					this.hockeBremse = num2;
					break;
				case 2:
					this.sprungDruecken = num2;
					break;
				case 3:
					break;
				case 4:
					this.linksRechtsDigital = num2;
					break;
				case 5:
					this.actionArcade = num2;
					break;
				}
			}
		}

		protected virtual void ResetInputs()
		{
			this.actionArcade = 0;
			this.sprungDruecken = 0;
			this.linksRechts = 0;
			this.linksRechtsDigital = 0;
			this.hockeBremse = 0;
		}

		public virtual void OnCrashChanged(bool A_1)
		{
		}

		public void SetWorld(global::Skiing.SkierPhysics A_1)
		{
			this.World = A_1;
		}

		/// <summary>
		/// Progress is reset to 0 and becomes 2.2 when entering Running.
		/// </summary>
		protected void EnterMode(RunPhase A_1)
		{
			this.RunMode = A_1;
			this.SetProgress(0.0);
			if (this.RunMode == RunPhase.Running)
			{
				this.SetProgress(2.2);
			}
		}

		/// <summary>
		/// Gate testing pauses while a respawn is pending, respawn handling runs only in Running
		/// mode, and LastTime is refreshed every step.
		/// </summary>
		public virtual void Update()
		{
			if (this.respawnTimer <= 0.0)
			{
				this.UpdateCurrentGate();
			}
			if (this.GetRunMode() == RunPhase.Running)
			{
				this.UpdateRespawn();
			}
			this.RecordTime();
		}

		/// <summary>
		/// Searches the spline only near the current distance, with a margin of twice the last
		/// step's movement plus 1 on each side, clamped to the spline length. Example: moving 3
		/// units at distance 100 searches 93 to 107.
		/// </summary>
		public virtual double ComputeSpeedSample()
		{
			double num = (this.World.GetCurrentPosition() - this.World.GetPreviousPosition()).Magnitude();
			double num2 = 2.0 * num;
			double num3 = this.World.Distance() - num2 - 1.0;
			double num4 = this.World.Distance() + num2 + 1.0;
			num3 = global::Scheduling.MathUtil.Max(num3, 0.0);
			num3 = global::Scheduling.MathUtil.Min(num3, this.World.Spline.GetLength());
			num4 = global::Scheduling.MathUtil.Max(num4, 0.0);
			num4 = global::Scheduling.MathUtil.Min(num4, this.World.Spline.GetLength());
			return this.World.Spline.FindLengthInRange(this.World.GetCurrentPosition(), num3, num4, false);
		}

		/// <summary>
		/// After checkpoint handling, adds a jump event on every airborne step with lateral speed
		/// below 5 and forward speed at least 5. It also adds one on the first grounded step when
		/// lateral speed is at least 5.
		/// </summary>
		public virtual void UpdateJumps()
		{
			if (this.GetDone())
			{
				return;
			}
			this.TryPreCheckpoint();
			// Loops so one long step can pass several checkpoints; the bound check stops at the
			// finish.
			while (this.CheckpointIndex < this.CheckpointTimes.Count && this.TryPassCheckpoint())
			{
			}
			if (this.World.IsAirborne())
			{
				if (this.World.GetLateralSpeed() < 5.0 && this.World.GetForwardSpeed() >= 5.0)
				{
					EventJump item = new EventJump(this.World.IsAirborne(), (float)this.World.GetForwardSpeed());
					this.Events.Add(item);
				}
			}
			else if (this.World.WasAirborne() && this.World.GetLateralSpeed() >= 5.0)
			{
				EventJump item2 = new EventJump(this.World.IsAirborne(), (float)this.World.GetForwardSpeed());
				this.Events.Add(item2);
			}
		}

		protected virtual void RecordTime()
		{
			this.LastTime = this.World.CurrentTime();
		}

		public virtual void OnEnd()
		{
		}

		/// <summary>
		/// Slides GateWindowStart so the pair it starts surrounds the skier, then tests both gates
		/// for a crash; other outcomes only update the flag-event marker. Replays skip this check.
		/// Example: offsets 100, 200, 300, 400 and distance 250 move the start from 0 to 1, so the
		/// gates at 200 and 300 are tested.
		/// </summary>
		private bool CheckGateWindowCrashes()
		{
			if (this.IsReplay)
			{
				return false;
			}

			int i;
			// The forward scan stops at Count - 2 so the second gate of the pair stays in range;
			// the backward scan corrects a start that lies ahead of the skier.
			for (i = this.GateWindowStart; i < this.Gates.Count - 2 && this.Gates[i + 1].Offset < World.Distance(); i++) { }
			for (; i > 0 && this.Gates[i].Offset > this.World.Distance(); i--) { }
			this.GateWindowStart = i;

			for (i = 0; i < 2; i++)
			{
				TrackSegment cp = this.Gates[this.GateWindowStart + i];
				TrackSegment.FlagPassed flagPassed;
				bool flagCaution;

				bool flag = cp.TestCrossing(this.World, true, out flagPassed, out flagCaution);
				if (flag) {
					this.SetFlagEvent (this.GetFlagEvent() || flagCaution);
					switch (flagPassed) {
					case TrackSegment.FlagPassed.FLAG_CRASHED_LEFT:
					case TrackSegment.FlagPassed.FLAG_CRASHED_RIGHT:
						global::Core.Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: flag2: " + this.FlagIndex + " " + flagPassed, null);
						this.SetCrashed(true);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Returns the current gate's offset, or -1 once every gate has been handled.
		/// </summary>
		public double GetNextFlagTime()
		{
			if (this.FlagIndex < this.Gates.Count)
			{
				TrackSegment cp = this.Gates[this.FlagIndex];
				return cp.Offset;
			}
			return -1.0;
		}

		/// <summary>
		/// Tests only the gate at FlagIndex. A pass advances the index and the passed count, and a
		/// crash sets crashed. A miss by an active skier advances the index, sets finished so
		/// UpdateRespawn schedules a retry, and sets paused only for a left miss; a miss by an
		/// inactive skier is only logged.
		/// </summary>
		private void UpdateCurrentGate()
		{
			if (this.FlagIndex < this.Gates.Count)
			{
				TrackSegment cp = this.Gates[this.FlagIndex];
				TrackSegment.FlagPassed flagPassed;
				bool flagCaution;
				bool flag = cp.TestCrossing(this.World, !this.IsReplay, out flagPassed, out flagCaution);
				if (flag)
				{
					// The flag-event marker is sticky: once a caution is seen it stays set until
					// ResetRun.
					this.SetFlagEvent(this.GetFlagEvent() || flagCaution);
					switch (flagPassed)
					{
					case TrackSegment.FlagPassed.FLAG_PASSED:
						global::Core.Globals.TraceCategoryMessage(LogCat.PHYSICS, "flag passed: " + this.FlagIndex, null);
						this.FlagIndex++;
						this.SetPassedFlagCount(this.GetPassedFlagCount() + 1);
						break;
					case TrackSegment.FlagPassed.FLAG_CRASHED_LEFT:
					case TrackSegment.FlagPassed.FLAG_CRASHED_RIGHT:
						global::Core.Globals.TraceCategoryMessage(LogCat.PHYSICS, "Skicrash: flag" + this.FlagIndex, null);
						this.SetCrashed(true);
						return;
					case TrackSegment.FlagPassed.FLAG_MISSED_LEFT:
					case TrackSegment.FlagPassed.FLAG_MISSED_RIGHT:
						global::Core.Globals.TraceCategoryMessage(LogCat.PHYSICS, "flag missed: " + this.FlagIndex + " " + flagPassed, null);
						if (!((SkierBase)this.World).IsInactive())
						{
							this.FlagIndex++;
							this.SetFinished(true);
							this.SetPaused(flagPassed == TrackSegment.FlagPassed.FLAG_MISSED_LEFT);
						}
						break;
					case TrackSegment.FlagPassed.FLAG_NOT_PASSED:
						break;
					}
				}
			}
		}
	}
}
