/*
 * Holds a full copy of one skier's state at one frame for rewinding: saveData captures the
 * interpolators, distances, timers, board physics, status, race data and animation, and readData
 * writes them all back into the skier. The interpolators and the checkpoint list are copied into
 * new objects, so later changes to the skier leave the saved state as it was. Restoring also sets
 * the skier's current frame, which gotoSnapShot then uses for the clock and the recorded data.
 */
using System.Collections.Generic;
using RaceControls;
using Geometry;

namespace Skiing
{
	public partial class SkierPhysics
	{
		public struct snapShot
		{
			public int Frame;

			public Interpolator LeftPathState;

			public Interpolator RightPathState;

			public Interpolator BodyPath;

			public double Distance;

			public bool IsResetting;

			private int airFrictionIndex;

			private BoardPhysics.PhysicsSnapshot physicsState;

			public SkierStatus Status;

			private bool forceStopped;

			private RaceController.RunSnapshot raceSnapshot;

			private List<int> checkPoints;

			private int crashCounter;

			private int distance;

			private int finalTime;

			private int maxJumpDistance;

			private int maxSpeed;

			private double respawnDistance;

			private SkierAnimator.AnimSnapshot animState;

			private double offset;

			private double crashTimer;

			private double missedFlagTimer;

			/// <summary>
			/// Restores the body pose directly from the saved interpolator, the trail paths by
			/// copying, and the race counters by replacing the checkpoint list contents.
			/// </summary>
			public void readData(SkierPhysics skier)
			{
				skier.RagdollConfig.SetPosition(this.BodyPath.CurrentPosition());
				skier.RagdollConfig.SetRotation(this.BodyPath.CurrentRotation());
				skier.LeftTrailPath.CopyFrom(this.LeftPathState);
				skier.RightTrailPath.CopyFrom(this.RightPathState);
				skier.SetDistance(this.Distance);
				skier.IsReplaying = this.IsResetting;
				skier.SetOffset(this.offset);
				skier.airFrictionIndex = this.airFrictionIndex;
				this.physicsState.readData(skier.physics);
				skier.CrashTimer = this.crashTimer;
				skier.respawnDistance = this.respawnDistance;
				skier.MissedFlagTimer = this.missedFlagTimer;
				skier.currentFrame = this.Frame;
				skier.SetStatus(this.Status);
				skier.ForceStopped = this.forceStopped;
				this.raceSnapshot.readData(skier.GetData());
				skier.RaceSource.FirstRaceData().checkPointList.Clear();
				skier.RaceSource.FirstRaceData().checkPointList.AddRange(this.checkPoints);
				skier.RaceSource.FirstRaceData().crashCounter = this.crashCounter;
				skier.RaceSource.FirstRaceData().distance = this.distance;
				skier.RaceSource.FirstRaceData().finalTime = this.finalTime;
				skier.RaceSource.FirstRaceData().maxJumpDistance = this.maxJumpDistance;
				skier.RaceSource.FirstRaceData().maxSpeed = this.maxSpeed;
				this.animState.Restore(skier.SkierPhysics2);
			}

			/// <summary>
			/// New interpolators and a new checkpoint list are created here so the snapshot keeps
			/// its own copies instead of sharing the skier's objects.
			/// </summary>
			public void saveData(SkierPhysics skier)
			{
				this.BodyPath = new Interpolator(true);
				this.BodyPath.CopyFrom(skier.RagdollConfig);
				this.LeftPathState = new Interpolator(true);
				this.LeftPathState.CopyFrom(skier.LeftTrailPath);
				this.RightPathState = new Interpolator(true);
				this.RightPathState.CopyFrom(skier.RightTrailPath);
				this.Distance = skier.Distance();
				this.IsResetting = skier.IsReplaying;
				this.offset = skier.Offset();
				this.airFrictionIndex = skier.airFrictionIndex;
				this.physicsState = default(BoardPhysics.PhysicsSnapshot);
				this.physicsState.saveData(skier.physics);
				this.crashTimer = skier.CrashTimer;
				this.respawnDistance = skier.respawnDistance;
				this.missedFlagTimer = skier.MissedFlagTimer;
				this.Frame = skier.currentFrame;
				this.Status = skier.GetStatus();
				this.forceStopped = skier.ForceStopped;
				this.raceSnapshot = skier.GetData().CreateSnapshot();
				this.raceSnapshot.saveData(skier.GetData());
				this.checkPoints = new List<int>();
				this.checkPoints.AddRange(skier.RaceSource.FirstRaceData().checkPointList);
				this.crashCounter = skier.RaceSource.FirstRaceData().crashCounter;
				this.distance = skier.RaceSource.FirstRaceData().distance;
				this.finalTime = skier.RaceSource.FirstRaceData().finalTime;
				this.maxJumpDistance = skier.RaceSource.FirstRaceData().maxJumpDistance;
				this.maxSpeed = skier.RaceSource.FirstRaceData().maxSpeed;
				this.animState = default(SkierAnimator.AnimSnapshot);
				this.animState.Capture(skier.SkierPhysics2);
			}
		}
	}
}
