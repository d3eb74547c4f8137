/*
 * Ends a run by bringing the board to a stop along the finish trajectory whose start point is
 * nearest the skier. If there is no trajectory, it waits finishDelay seconds and then teleports
 * the skier to finishLine. Update picks the trajectory on its first call; AnimateToFinish records
 * the start state on its first step. Each later step sets the board's momentum and angular
 * momentum so that it reaches a ground-snapped target pose. Reset clears the timers and flags but
 * keeps the ground-normal ring.
 */
using System.Collections.Generic;
using App.Serialization;
using Geometry;
using Physics;
using RaceControls;
using Scheduling;
using UnityEngine;

namespace Skiing {

	public class FinishRunController {
		public  Transform           finishLine;
		public  List<SplineCurve>   trajectories;
		public  bool                resultFlag;
		private double              deceleration;
		private double              runOutDuration;
		private bool                reversed;
		private bool                finished;
		private double              startSpeed;
		private Vector3D            startDirection;
		private Vector3D            startPosition;
		private Vector3D            startVelocity;
		private SplineCurve         trajectory;
		private double              finishDelay = 1.0;
		private bool                started;
		private double              elapsed;
		private BoardPhysics        board;
		private Vector3D[]          groundNormals;
		private int                 normalIndex;
		private PhysicsManager      physics;
		private SkierPhysics        skier;

		public   FinishRunController(PhysicsManager physics, SkierPhysics skier, BoardPhysics board) {
			this.physics = physics;
			this.skier   = skier;
			this.board   = board;
		}

		public void                      Reset() {
			finishDelay = 1.0;
			elapsed     = 0.0;
			reversed    = false;
			started     = false;
			finished    = false;
		}

		public void                      Update(double deltaTime) {
			// Only the teleport branch counts finishDelay down; the trajectory branch stops
			// through the finished flag instead.
			if (finishDelay <= 0.0) return;
			if (!started) {
				started = true;
				Start();
			}
			if (trajectory != null) {
				if (!finished) AnimateToFinish(deltaTime);
			} else if ((finishLine != null)) {
				finishDelay -= deltaTime;
				if (finishDelay <= 0.0) {
					skier.SetStatus(SkierBase.SkierStatus.FINISHANIMATION);
					skier.ShowSkier();
					skier.Teleport(new Vector3D(finishLine.position), new DoubleQuaternion(finishLine.rotation), true);
					skier.SkierPhysics2.IsWin = resultFlag;
					board.isFrozen = true;
					board.SetBoardPosition(Vector3D.Zero);
					board.GetBoardBody().Momentum = Vector3D.Zero;
					board.GetBoardBody().Force = Vector3D.Zero;
					board.GetBoardBody().Torque = Vector3D.Zero;
					board.GetBoardBody().AngularMomentum = Vector3D.Zero;
				}
			}
		}

		private void                     AnimateToFinish(double deltaTime) {
			double v      = 1.0;
			if (elapsed == 0.0) {
				board.isFrozen = true;
				startVelocity  = board.GetLastVelocityDelta();
				startVelocity.A(1, 0.0);
				startSpeed     = startVelocity.Magnitude();
				startPosition  = skier.GetCurrentPosition();
				startDirection = skier.GetBoardForward();
				// A negative beam load sets reversed: the start direction is flattened and
				// negated, and the heading is negated again below.
				if (board.GetBeamLoad() < 0.0) {
					reversed = true;
					startDirection.Y = 0.0;
					startDirection = startDirection*-1;
				}
				var h   = trajectory.GetLength();
				// Position follows s(t) = v0 t + a t^3 / 6 with a = -2 v0 / T^2, which makes speed
				// zero at T and s(T) equal the trajectory length. For length 30 and v0 10, T = 4.5
				// s and a is about -0.988.
				runOutDuration = (v+2)*h / ((v + 1)*startSpeed);
				deceleration = -(v + 1)*startSpeed / MathUtil.Pow(runOutDuration, v + 1);
			}
			elapsed += deltaTime;
			double num3= elapsed;
			if (num3 > runOutDuration) num3 = runOutDuration;
			Vector3D eye  = GetBlendedPosition(num3);
			Vector3D xA2;
			// During the last 20% of the run-out the heading comes from the spline frame at the
			// current arc length; before that it is the difference to the blended position 0.1 s
			// ahead.
			if (num3 + 0.2 * runOutDuration > runOutDuration) {
				var s  = num3 * startSpeed + deceleration * MathUtil.Pow(num3, v + 2) / ((v + 1) * (v + 2));
				var h = trajectory.GetParamFromLength(s);
				trajectory.TryGetFrame(out xA2, h);
				xA2.A(1, 0.0);
				xA2.Normalize();
			} else {
				var xA  = GetBlendedPosition(num3 + 0.1);
				xA2 = xA - eye;
				xA2.A(1, 0.0);
				xA2.Normalize();
			}
			if (reversed)
				xA2 *= -1;
			var num5 = startSpeed + deceleration * num3;
			var dir      = num5 * xA2;
			Vector3D vector3 = eye;
			// The ground probe runs from 5000 above the target down to its mirror point 5000
			// below.
			vector3.Y = (5000.0);
			Vector3D v2 = vector3;
			v2.Y = -v2.Y;
			var   num6 = 0.12;
			JointState raycastHitD;
			if (physics.Raycast(out raycastHitD, vector3, v2, true)) {
				eye.A(1, raycastHitD.AnchorA.Y + num6);
				if (groundNormals == null) {
					// The first hit fills all ten slots, so the averaged normal is never weighed
					// down by empty entries; later hits overwrite one slot in turn.
					groundNormals = new Vector3D[10];
					for (var i = 0; i < groundNormals.Length; i++) {
						groundNormals[i] = raycastHitD.AnchorB;
					}
				} else {
					groundNormals[normalIndex] = raycastHitD.AnchorB;
				}
				normalIndex++;
				if (normalIndex >= groundNormals.Length) normalIndex = 0;
			}
			// Averages the ring of ground normals; if no hit has occurred yet, it falls back to
			// world up.
			Vector3D zero = groundNormals == null ? new Vector3D(Vector3.up) : Vector3D.Zero;
			foreach (Vector3D v3 in groundNormals ?? new Vector3D[0]) {
				zero += v3;
			}
			zero.Normalize();
			// Adds the velocity that closes the gap to the target within this step, so position
			// errors are corrected at once.
			var item         = (eye - skier.GetCurrentPosition()) / deltaTime;
			dir += item;
			board.GetBoardBody().SetMomentum(dir * board.GetBoardBody().Mass);
			Vector3D xA3 = zero;
			var      aD    = xA2;
			aD.Normalize();
			Vector3D aQ  = xA3.Cross(aD);
			// The two cross products make the heading perpendicular to the averaged ground normal,
			// which gives an orthogonal frame with that normal as up.
			aD = aQ.Cross(xA3);
			aQ.Normalize();
			aD.Normalize();
			Matrix3 frame  = new Matrix3(aQ, xA3, aD, true);
			// The rotation from the current orientation to the target frame, as axis times angle
			// over deltaTime, is passed through the inverse inertia tensor and set as angular
			// momentum.
			Matrix3 ca2    = frame * board.GetBoardBody().Orientation.Transposed();
			ca2.ToAxisAngle(out var xA4, out var w);
			xA4 = xA4 * w / deltaTime;
			Vector3D aV  = board.GetBoardBody().InertiaTensor.Inverse() * xA4;
			board.GetBoardBody().AngularMomentum = aV;
			double num10 = 0.0;
			// num10 is zero, so the animation finishes exactly at runOutDuration.
			if (num3 >= runOutDuration - num10 && !finished) {
				finished = true;
				skier.SetStatus(SkierBase.SkierStatus.FINISHANIMATION);
				skier.ShowSkier();
				skier.SkierPhysics2.IsWin = resultFlag;
				board.isFrozen = true;
				board.SetBoardPosition(Vector3D.Zero);
				board.GetBoardBody().Momentum = Vector3D.Zero;
				board.GetBoardBody().Force = Vector3D.Zero;
				board.GetBoardBody().Torque = Vector3D.Zero;
				board.GetBoardBody().AngularMomentum = Vector3D.Zero;
			}
		}

		private Vector3D                 GetBlendedPosition(double time) {
			double v      = 1.0;
			if (time > runOutDuration) time = runOutDuration;
			var num5 = time * startSpeed + deceleration * MathUtil.Pow(time, v + 2) / ((v + 1) * (v + 2));
			// The blend weight moves from the straight line to the spline over the first half of
			// the run-out; with T 4.5 and t 1.125, each counts half.
			var num3  = 2 * time / runOutDuration;
			if (num3 > 1.0) num3 = 1.0;
			var num4 = 1.0 - num3;
			Vector3D v3  = trajectory.GetPosition(num5);
			return num3 * v3 + num4 * (startPosition + startDirection * num5);
		}

		private SplineCurve              FindNearestTrajectory(Vector3D position) {
			if (trajectories == null) return null;
			SplineCurve fz3 = null;
			var num3  = double.MaxValue;
			for (var i = 0; i < trajectories.Count; i++) {
				SplineCurve fz = trajectories[i];
				Vector3D v      = fz.GetPosition(0.0);
				var num2 = (v - position).SqrMagnitude();
				// The comparison is strict, so ties keep the earlier curve; an empty or null list
				// returns null, which selects the teleport branch.
				if (!(num2 < num3)) continue;
				num3 = num2;
				fz3  = fz;
			}
			return fz3;
		}

		private void                     Start() {
			trajectory = FindNearestTrajectory(skier.GetCurrentPosition());
		}

	}
}
