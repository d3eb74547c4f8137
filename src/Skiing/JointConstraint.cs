/*
 * Couples two rigid bodies at matching anchor points, working with four sample points per joint:
 * the anchor itself, and the anchor moved along each of the three columns of its anchor frame.
 * Prepare runs once per physics step, triggered by whichever iterate method first sees a new
 * stepCount. It turns those points into world offsets, separations and per-point inertia matrices
 * that both iterate methods read. IteratePositions pushes each point with a finite limit back
 * inside its radius with impulses, and IterateVelocities pulls the three axis points toward a
 * small fixed gap with capped forces and optional damping. When the joint is disabled,
 * IntegrateBodies instead snaps body B rigidly onto body A.
 */
using System;

using UnityEngine;

using Geometry;


namespace Skiing
{
	public class JointConstraint
	{
		/// <summary>
		/// Radius each sample point's separation may reach; the constructors fill slots 0–2 from
		/// the limits vector and set slot 3, the bare anchor, to 0.01. A value of Double.MaxValue
		/// switches a slot off.
		/// </summary>
		public double[] AxisLimits = new double[4];

		public Matrix3 AnchorSkewA;
		public Matrix3 AnchorSkewB;
		public Geometry.Vector3D LocalAnchorA; // position
		public Geometry.Vector3D LocalAnchorB;
		/// <summary>
		/// Read only by IterateVelocities; no constructor sets it, so it starts false.
		/// </summary>
		public bool ApplyDamping;
		/// <summary>
		/// When true, IteratePositions makes B follow A through IntegrateBodies, and
		/// IterateVelocities does nothing.
		/// </summary>
		public bool IsDisabled;
		/// <summary>
		/// IterateVelocities caps each axis's pull at MaxForce.A(i) and skips the axis when that
		/// value is zero.
		/// </summary>
		public Geometry.Vector3D MaxForce;
		public RigidBody BodyA;
		public RigidBody BodyB;
		/// <summary>
		/// When false, body A gets no impulses or forces, and its effective inertia is neither
		/// computed nor read.
		/// </summary>
		public bool BodyADynamic;

		/// <summary>
		/// Squares of AxisLimits, so the squared distance can be compared without a square root
		/// until a limit is exceeded.
		/// </summary>
		public double[] AxisLimitsSquared = new double[4];
		private Matrix3 skewA = Matrix3.Zero();
		private Matrix3 negatedSkewA = Matrix3.Zero();
		private Matrix3 skewB = Matrix3.Zero();
		private Matrix3 negatedSkewB = Matrix3.Zero();
		private Geometry.Vector3D axisA;
		/// <summary>
		/// Per point: the angular map times the skew matrix, so d·(K d) is the rotational share of
		/// the impulse denominator along direction d.
		/// </summary>
		private Matrix3[] effectiveInertiaA = new Matrix3[4];
		private Geometry.Vector3D axisB;
		private Matrix3[] effectiveInertiaB = new Matrix3[4];
		private Matrix3 tempMatrix = new Matrix3();

		/// <summary>
		/// Step for which the cached arrays were last prepared; −1 means never, so the first
		/// iterate call in any step runs Prepare.
		/// </summary>
		private int lastStep;
		private Matrix3 tempMatrix2 = new Matrix3();
		/// <summary>
		/// Per point: the negated skew of the world offset times InertiaTensor, used to turn a
		/// body's angular momentum into its rotational velocity at that point.
		/// </summary>
		private Matrix3[] angularMapA = new Matrix3[4];
		private Matrix3[] angularMapB = new Matrix3[4];
		private Geometry.Vector3D[] localOffsetsA = new Geometry.Vector3D[4];
		private Geometry.Vector3D[] localOffsetsB = new Geometry.Vector3D[4];
		private Geometry.Vector3D[] worldOffsetsA = new Geometry.Vector3D[4];
		private Geometry.Vector3D[] worldOffsetsB = new Geometry.Vector3D[4];
		/// <summary>
		/// Per point: B's world point minus A's world point, as measured when Prepare ran.
		/// </summary>
		private Geometry.Vector3D[] separations = new Geometry.Vector3D[4];
		private Geometry.Vector3D centerOffset;

		/// <summary>
		/// Limits below 0.01 are raised to 0.01 so no slot has a zero radius; for example 0.004
		/// becomes 0.01, with square 0.0001. Slot 3 is forced to 0.01 whatever was passed.
		/// </summary>
		public JointConstraint(RigidBody bodyA, RigidBody bodyB, Geometry.Vector3D localAnchorA, Geometry.Vector3D localAnchorB, Matrix3 anchorSkewA, Matrix3 anchorSkewB, Geometry.Vector3D limits, Geometry.Vector3D maxForce, bool bodyADynamic) {
			BodyA = bodyA;
			BodyB = bodyB;
			for (int k = 0; k < 3; k++) {
				AxisLimits[k] = limits.A(k);
			}
			AxisLimits[3] = 0.01;
			double minLimit = 0.01;
			IsDisabled = false;
			lastStep = -1;
			LocalAnchorA = localAnchorA;
			LocalAnchorB = localAnchorB;
			AnchorSkewA = anchorSkewA;
			AnchorSkewB = anchorSkewB;
			for (int l = 0; l < 4; l++) {
				if (l != 3) {
					if (AxisLimits[l] < minLimit) {
						AxisLimits[l] = minLimit;
					}
				} else {
					AxisLimits[l] = minLimit;
				}
				AxisLimitsSquared[l] = AxisLimits[l] * AxisLimits[l];
			}
			MaxForce = maxForce;
			BodyADynamic = bodyADynamic;
		}

		/// <summary>
		/// Anchors sit at the body origins with identity anchor frames; limits are clamped as in
		/// the other constructor.
		/// </summary>
		public JointConstraint(RigidBody bodyA, RigidBody bodyB, Geometry.Vector3D limits, Geometry.Vector3D maxForce, bool bodyADynamic) {
			BodyA = bodyA;
			BodyB = bodyB;
			double minLimit = 0.01;
			lastStep = -1;
			IsDisabled = false;
			LocalAnchorA = Geometry.Vector3D.Zero;
			LocalAnchorB = Geometry.Vector3D.Zero;
			AnchorSkewA = Matrix3.Identity();
			AnchorSkewB = Matrix3.Identity();
			for (int l = 0; l < 4; l++) {
				if (l != 3) {
					AxisLimits[l] = limits.A(l);
					if (AxisLimits[l] < minLimit) {
						AxisLimits[l] = minLimit;
					}
				} else {
					AxisLimits[l] = minLimit;
				}
				AxisLimitsSquared[l] = AxisLimits[l] * AxisLimits[l];
			}
			MaxForce = maxForce;
			BodyADynamic = bodyADynamic;
		}

		/// <summary>
		/// AxisLimits starts as all zeros from the new array, so every slot becomes 0.01; a zero
		/// MaxForce turns off every velocity pull.
		/// </summary>
		protected JointConstraint() {
			double minLimit = 0.01;
			IsDisabled = false;
			lastStep = -1;
			LocalAnchorA = Geometry.Vector3D.Zero;
			LocalAnchorB = Geometry.Vector3D.Zero;
			AnchorSkewA = Matrix3.Identity();
			AnchorSkewB = Matrix3.Identity();
			MaxForce = Geometry.Vector3D.Zero;
			BodyADynamic = true;
			for (int l = 0; l < 4; l++) {
				if (l != 3) {
					if (AxisLimits[l] < minLimit) {
						AxisLimits[l] = minLimit;
					}
				} else {
					AxisLimits[l] = minLimit;
				}
				AxisLimitsSquared[l] = AxisLimits[l] * AxisLimits[l];
			}
		}

		/// <summary>
		/// Makes B follow A rigidly. B's orientation is A's combined with A's anchor frame and the
		/// transpose of B's, and B's position is set so the two world anchors coincide. B's
		/// orientation is rebuilt first so its anchor uses the new pose. B's velocity becomes A's
		/// plus ω × (posB − posA), with ω taken from A's InertiaTensor applied to its angular
		/// momentum. B's angular momentum is then rebuilt from ω through B's world inertia
		/// (Orientation · LocalInertia · OrientationConjugate).
		/// </summary>
		public virtual void IntegrateBodies() {
			Matrix3.Transpose(ref AnchorSkewB, ref tempMatrix);
			Matrix3.Multiply(ref AnchorSkewA, ref tempMatrix, ref tempMatrix2);
			Matrix3.Multiply(ref BodyA.Orientation, ref tempMatrix2, ref BodyB.Orientation);
			Geometry.Vector3D anchorA;
			Matrix3.TransformVector(ref BodyA.Orientation, ref LocalAnchorA, out anchorA);
			Geometry.Vector3D anchorB;
			Matrix3.TransformVector(ref BodyB.Orientation, ref LocalAnchorB, out anchorB);
			Geometry.Vector3D.Subtract(ref anchorA, ref anchorB, out anchorA);
			Geometry.Vector3D.Add(ref BodyA.Position, ref anchorA, out BodyB.Position);
			Geometry.Vector3D angularVelocity;
			Matrix3.TransformVector(ref BodyA.InertiaTensor, ref BodyA.AngularMomentum, out angularVelocity);
			Geometry.Vector3D offset;
			Geometry.Vector3D.Subtract(ref BodyB.Position, ref BodyA.Position, out offset);
			Geometry.Vector3D tangentialVelocity;
			Geometry.Vector3D.Cross(ref angularVelocity, ref offset, out tangentialVelocity);
			Geometry.Vector3D momentum;
			Geometry.Vector3D.Scale(ref BodyA.Momentum, BodyA.InverseMass, out momentum);
			Geometry.Vector3D.Add(ref momentum, ref tangentialVelocity, out momentum);
			Geometry.Vector3D.Scale(ref momentum, BodyB.Mass, out momentum);
			BodyB.SetMomentum(momentum);
			Matrix3.Multiply(ref BodyB.Orientation, ref BodyB.LocalInertia, ref tempMatrix);
			Matrix3.Multiply(ref tempMatrix, ref BodyB.OrientationConjugate, ref tempMatrix2);
			Matrix3.TransformVector(ref tempMatrix2, ref angularVelocity, out BodyB.AngularMomentum);
		}

		/// <summary>
		/// Prepare runs before the IsDisabled check, so the caches stay current for the step even
		/// while the joint is disabled.
		/// </summary>
		public virtual void IteratePositions(Physics.PhysicsManager physics, int iteration, int iterationCount) {
			if (physics.stepCount != lastStep) {
				this.Prepare();
				lastStep = physics.stepCount;
			}
			if (IsDisabled) {
				this.IntegrateBodies();
				return;
			}
			if (BodyB == null) {
				Core.Globals.ReportError("JointConstraintP2.Iterate Error: Body2 is null", null);
				return;
			}
			double rate = physics.StepDuration;
			double inverseRate = 1.0 / rate;
			// Point velocity is B's linear velocity minus A's plus the difference of the
			// rotational parts from the angular maps; predicted is where the separation would be
			// after one step at that velocity.
			for (int i = 0; i < 4; i++) {
				if (AxisLimits[i] != Double.MaxValue) {
					Geometry.Vector3D velocityB;
					Geometry.Vector3D.Scale(ref BodyB.Momentum, BodyB.InverseMass, out velocityB);
					Geometry.Vector3D relativeVelocity;
					Geometry.Vector3D.Scale(ref BodyA.Momentum, BodyA.InverseMass, out relativeVelocity);
					Geometry.Vector3D.Subtract(ref velocityB, ref relativeVelocity, out relativeVelocity);
					Geometry.Vector3D angularB;
					Matrix3.TransformVector(ref angularMapB[i], ref BodyB.AngularMomentum, out angularB);
					Geometry.Vector3D angularA;
					Matrix3.TransformVector(ref angularMapA[i], ref BodyA.AngularMomentum, out angularA);
					Geometry.Vector3D pointVelocity;
					Geometry.Vector3D.Subtract(ref angularB, ref angularA, out pointVelocity);
					Geometry.Vector3D.Add(ref pointVelocity, ref relativeVelocity, out pointVelocity);
					Geometry.Vector3D predicted;
					Geometry.Vector3D.Scale(ref pointVelocity, rate, out predicted);
					Geometry.Vector3D.Add(ref separations[i], ref predicted, out predicted);
					double distanceSquared = predicted.SqrMagnitude();
					// Outside the limit, the predicted separation is clamped back onto the limit
					// sphere. Example: a limit of 0.01 and a predicted length of 0.02 give clamped
					// = 0.5 × predicted, so correction = −0.5 × predicted / dt.
					if (distanceSquared > AxisLimitsSquared[i]) {
						double distance = Math.Sqrt(distanceSquared);
						Geometry.Vector3D clamped;
						if (distance > 0.001) {
							Geometry.Vector3D.Scale(ref predicted, AxisLimits[i] / distance, out clamped);
						} else {
							// Guards the division by distance against tiny separations.
							continue;
						}
						Geometry.Vector3D correction;
						Geometry.Vector3D.Subtract(ref clamped, ref predicted, out correction);
						Geometry.Vector3D.Scale(ref correction, inverseRate, out correction);
						Geometry.Vector3D impulseDirection;
						// The needed velocity change is the velocity that would reach the clamped
						// point minus the current point velocity; the value Normalize returns is
						// used as its size.
						Geometry.Vector3D.Subtract(ref correction, ref pointVelocity, out impulseDirection);
						double magnitude = impulseDirection.Normalize();
						if (magnitude < 0.001) {
							continue;
						}
						bool applyToA = BodyADynamic;
						bool applyToB = true;
						if (!applyToA && !applyToB) {
							continue;
						}
						// Caps the requested velocity change at 25 per iteration.
						if (magnitude > 25.0) {
							magnitude = 25.0;
						}
						// The effective inverse mass along the direction is d·(K d) plus the
						// inverse mass for each body that moves, so magnitude / denominator is the
						// impulse that gives the requested velocity change.
						double denominator = 0.0;
						if (applyToA) {
							Geometry.Vector3D inertiaA;
							Matrix3.TransformVector(ref effectiveInertiaA[i], ref impulseDirection, out inertiaA);
							denominator += Geometry.Vector3D.Dot(ref impulseDirection, ref inertiaA) + BodyA.InverseMass;
						}
						Geometry.Vector3D inertiaB;
						if (applyToB) {
							Matrix3.TransformVector(ref effectiveInertiaB[i], ref impulseDirection, out inertiaB);
							denominator += Geometry.Vector3D.Dot(ref impulseDirection, ref inertiaB) + BodyB.InverseMass;
						}
						Geometry.Vector3D impulse = impulseDirection * (magnitude / denominator);
						// Equal and opposite impulses, each applied at that body's world offset; B
						// always receives one.
						if (applyToA) {
							Geometry.Vector3D negatedImpulse = -impulse;
							BodyA.ApplyImpulseAt(worldOffsetsA[i], negatedImpulse);
						}
						if (applyToB) {
							BodyB.ApplyImpulseAt(worldOffsetsB[i], impulse);
						}
					}
				}
			}
		}

		public virtual void IterateVelocities(Physics.PhysicsManager physics) {
			if (IsDisabled) {
				return;
			}
			if (physics.stepCount != lastStep) {
				this.Prepare();
				lastStep = physics.stepCount;
			}
			// Four passes over the three axis points; slot 3, the bare anchor, is not driven here.
			for (int j = 1; j <= 4; j++) {
				double rate = physics.StepDuration;
				double inverseRate = 1.0 / rate;
				for (int i = 0; i < 3; i++) {
					if (MaxForce.A(i) != 0.0) {
						Geometry.Vector3D relativeVelocity = BodyB.Momentum * BodyB.InverseMass - BodyA.Momentum * BodyA.InverseMass;
						Geometry.Vector3D pointVelocity = angularMapB[i] * BodyB.AngularMomentum - angularMapA[i] * BodyA.AngularMomentum + relativeVelocity;
						Geometry.Vector3D predicted = separations[i] + pointVelocity * rate;
						double distanceSquared = predicted.SqrMagnitude();
						// 2.5e-05 is 0.005 squared: points already within 0.005 are left alone,
						// and the rest are pulled toward a separation of length 0.005 in the same
						// direction. Example: a predicted length of 0.02 gives target = 0.25 ×
						// predicted.
						if (distanceSquared > 2.5e-05) {
							double distance = Math.Sqrt(distanceSquared);
							Geometry.Vector3D target = Geometry.Vector3D.Zero;
							if (distance > 0.0) {
								target = predicted * (0.005 / distance);
							}
							Geometry.Vector3D correction = (target - predicted) * inverseRate;
							Geometry.Vector3D impulseDirection = correction - pointVelocity;
							double magnitude = impulseDirection.Normalize();
							if (magnitude < 0.001) {
								continue;
							}
							bool applyToA = BodyADynamic;
							bool applyToB = true;
							if (!applyToA && !applyToB) {
								continue;
							}
							double denominator = 0.0;
							if (applyToA) {
								denominator += impulseDirection.Dot(effectiveInertiaA[i] * impulseDirection) + BodyA.InverseMass;
							}
							if (applyToB) {
								denominator += impulseDirection.Dot(effectiveInertiaB[i] * impulseDirection) + BodyB.InverseMass;
							}
							double impulseMagnitude = magnitude / denominator;
							// The impulse size is capped at this axis's MaxForce.A(i).
							if (impulseMagnitude > MaxForce.A(i)) {
								impulseMagnitude = MaxForce.A(i);
							}
							Geometry.Vector3D impulse = impulseDirection * impulseMagnitude;
							// Applied as torque (offset × impulse) plus force rather than as an
							// instant impulse.
							if (applyToA) {
								BodyA.Torque -= worldOffsetsA[i].Cross(impulse);
								BodyA.ApplyForce(-impulse);
							}
							if (applyToB) {
								BodyB.Torque += worldOffsetsB[i].Cross(impulse);
								BodyB.ApplyForce(impulse);
							}
						}
					}
				}
			}
			// Removes 40% of the relative linear velocity with force = 0.4 Δv / ((1/mB +
			// 1/mA)·dt). Example: Δv = 1, both masses 1 and dt = 0.01 give 0.4 / 0.02 = 20. B is
			// pushed along vA − vB and A the opposite way; A's mass term and force are left out
			// when A is not dynamic.
			if (this.ApplyDamping) {
				Geometry.Vector3D velocityA = BodyA.GetLinearVelocity();
				Geometry.Vector3D velocityB = BodyB.GetLinearVelocity();
				Geometry.Vector3D velocityDifference = velocityA - velocityB;
				double damping = 0.4;
				Geometry.Vector3D remaining = velocityDifference * (1.0 - damping);
				double inverseMassSum = 1.0 / BodyB.Mass;
				if (this.BodyADynamic) {
					inverseMassSum += 1.0 / BodyA.Mass;
				}
				inverseMassSum *= physics.StepDuration;
				Geometry.Vector3D dampingForce = (velocityDifference - remaining) / inverseMassSum;
				if (this.BodyADynamic) {
					BodyA.ApplyForce(-dampingForce);
				}
				BodyB.ApplyForce(dampingForce);
			}
		}

		/// <summary>
		/// Skew-symmetric matrix built from vector.A(0), A(1) and A(2): the diagonal is zero and
		/// each off-diagonal entry is the negative of its mirror, for example M01 = −A(2) and M10 =
		/// A(2).
		/// </summary>
		private void BuildSkewMatrix(Geometry.Vector3D vector, ref Matrix3 result) {
			result.M00 = 0.0;
			result.M01 = -vector.A(2);
			result.M02 = vector.A(1);
			result.M10 = vector.A(2);
			result.M11 = 0.0;
			result.M12 = -vector.A(0);
			result.M20 = -vector.A(1);
			result.M21 = vector.A(0);
			result.M22 = 0.0;
		}

		/// <summary>
		/// Slot 3 is the bare anchor; slots 0–2 add column i of the anchor frame to it, so their
		/// separations track relative rotation as well as position.
		/// </summary>
		private void Prepare() {
			this.localOffsetsA[3].Set(ref LocalAnchorA);
			this.localOffsetsB[3].Set(ref LocalAnchorB);
			for (int i = 0; i < 3; i++) {
				this.AnchorSkewA.GetColumnInto(i, ref this.axisA);
				this.AnchorSkewB.GetColumnInto(i, ref this.axisB);
				Geometry.Vector3D.Add(ref this.LocalAnchorA, ref this.axisA, out this.localOffsetsA[i]);
				Geometry.Vector3D.Add(ref this.LocalAnchorB, ref this.axisB, out this.localOffsetsB[i]);
			}
			if (angularMapA[0] == null) {
				for (int j = 0; j < angularMapA.Length; j++) {
					angularMapA[j] = new Matrix3();
					angularMapB[j] = new Matrix3();
					effectiveInertiaA[j] = new Matrix3();
					effectiveInertiaB[j] = new Matrix3();
				}
			}
			// Offset between the body origins, added to each world-offset difference to give
			// point-to-point separations.
			Geometry.Vector3D.Subtract(ref BodyB.Position, ref BodyA.Position, out centerOffset);
			for (int i = 0; i < 4; i++) {
				// Skips slots that both iterate methods ignore: a MaxValue limit combined with
				// either slot 3 or a zero MaxForce.A(i).
				if (AxisLimits[i] == Double.MaxValue && (i == 3 || MaxForce.A(i) == 0.0)) {
					continue;
				}
				Matrix3.TransformVector(ref BodyA.Orientation, ref localOffsetsA[i], out worldOffsetsA[i]);
				Matrix3.TransformVector(ref BodyB.Orientation, ref localOffsetsB[i], out worldOffsetsB[i]);
				this.BuildSkewMatrix(worldOffsetsA[i], ref this.skewA);
				this.BuildSkewMatrix(worldOffsetsB[i], ref this.skewB);
				this.negatedSkewA = -this.skewA;
				this.negatedSkewB = -this.skewB;
				// Caches the angular maps that turn each body's angular momentum into rotational
				// velocity at this point, as read by both iterate methods.
				Matrix3.Multiply(ref this.negatedSkewA, ref BodyA.InertiaTensor, ref angularMapA[i]);
				Matrix3.Multiply(ref this.negatedSkewB, ref BodyB.InertiaTensor, ref angularMapB[i]);
				// A's effective inertia is refreshed only when A is dynamic, matching the iterate
				// methods, which read it only then.
				if (this.BodyADynamic) {
					Matrix3.Multiply(ref angularMapA[i], ref this.skewA, ref effectiveInertiaA[i]);
				}
				Matrix3.Multiply(ref angularMapB[i], ref this.skewB, ref effectiveInertiaB[i]);
				// Separation = (posB + world offset B) − (posA + world offset A).
				Geometry.Vector3D.Subtract(ref worldOffsetsB[i], ref worldOffsetsA[i], out separations[i]);
				Geometry.Vector3D.Add(ref separations[i], ref centerOffset, out separations[i]);
			}
		}
	}
}
