/*
 * Rigid-body state for a simulation step: position, orientation matrix, linear and angular
 * momentum, and accumulated force and torque. The Apply methods add forces and impulses.
 * IntegrateForces turns the accumulated force and torque into momentum, and IntegrateMotion then
 * moves position and orientation from momentum and refreshes the orientation-dependent inertia.
 * Force and torque stay accumulated until ResetForces clears them. InertiaTensor holds Orientation
 * * WorldInertia * OrientationConjugate, where WorldInertia is the inverse of LocalInertia, so it
 * must be recomputed whenever either of them changes.
 */
using System;
using System.Linq;
using Geometry;
using Core;
using Scheduling;



namespace Skiing {
	public class RigidBody {
		public double AngularSpeed;
		public Matrix3 LocalInertia;

		public double InverseMass;
		public Matrix3 OrientationConjugate;
		public Matrix3 WorldInertia;
		/// <summary>
		/// Multiplies angular momentum to give angular velocity, so it acts as the world-space
		/// inverse inertia.
		/// </summary>
		public Matrix3 InertiaTensor;
		public bool IsAwake;

		public Vector3D Position;
		public Vector3D AngularMomentum;
		public Vector3D Force;
		public Vector3D Momentum;
		public Vector3D Torque;

		public double Mass;
		public Matrix3 Orientation;

		public RigidBody(Matrix3 localInertia, double mass, Vector3D position, Matrix3 orientation) {
			this.LocalInertia = localInertia;

			this.Mass = mass;
			this.Orientation = orientation;
			this.Position = position;
			Globals.LogCategoryTrace(LogCat.PHYSICS, "RigidBodySC position = " + position);
			this.InverseMass = 1d / this.Mass;
			this.OrientationConjugate = this.Orientation.Transposed();
			this.WorldInertia = this.LocalInertia.Inverse();
			this.InertiaTensor = this.Orientation * this.WorldInertia * this.OrientationConjugate;
        }

		public RigidBody(RigidBody other) {
			this.CopyFrom(other);
		}

		// additive modify force
		public void ApplyForce(Vector3D force) {
			this.Force = this.Force + force;
			var magnitude = Force.Magnitude();
			// Checks the accumulated total, not only the added force, against 2,000,000.
			if (magnitude > 2000000d) {
				Globals.AssertFail("HUGE FORCE");
			}
		}

		// additive modify force
		public void ApplyForceAt(Vector3D offset, Vector3D force) {
			// Torque gains offset × force, with offset as the lever arm of the application point.
			this.Torque = this.Torque + Vector3D.Cross(offset, force);
			this.Force = this.Force + force;
		}

		// additive modify momentum
		public void ApplyImpulse(Vector3D impulse) {
			this.Momentum = this.Momentum + impulse;
		}

		// additive modify momentum and angular momentum
		public void ApplyImpulseAt(Vector3D offset, Vector3D impulse) {
			this.AngularMomentum = this.AngularMomentum + Vector3D.Cross(offset, impulse);
			this.Momentum = this.Momentum + impulse;
		}

		public Double EffectiveInverseMass(Vector3D offset, Vector3D direction) {
			// Computes 1/m + d·((I⁻¹(r×d))×r), with r the offset and I⁻¹ the InertiaTensor. This
			// is the inverse mass that an impulse along direction meets at that point, counting
			// both the linear and the rotational response.
			Vector3D angularPart = Vector3D.Cross((offset * -1), (((this.InertiaTensor * Vector3D.Cross(offset, direction)))));
			double result = (Vector3D.Dot(direction, angularPart) + this.InverseMass);
			return result;
		}

		public Vector3D GetLinearVelocity() {
			return this.Momentum * this.InverseMass;
		}

		public Vector3D GetPointVelocity(Vector3D offset) {
			// Point velocity is ω × r + v, with ω = InertiaTensor * AngularMomentum and v =
			// Momentum / mass.
			Vector3D velocity = Vector3D.Cross((this.InertiaTensor * this.AngularMomentum), offset) + (this.Momentum * this.InverseMass);
			return velocity;
		}

		// clears forces
		public void ResetForces(){
			this.Force = Vector3D.Zero;
			this.Torque = Vector3D.Zero;
		}

		// direct set linear force
		public void SetForce(Vector3D force) {
            this.Force = force;
			var magnitude = this.Force.Magnitude();
			if (magnitude > 2000000d) {
				Globals.AssertFail("HUGE FORCE");
			}
		}

		//direct set momentum
		public void SetMomentum(Vector3D momentum) {
			this.Momentum = momentum;
		}

		// changes body inertia
		public void SetLocalInertia(Matrix3 localInertia) {
			this.LocalInertia = localInertia;
			this.WorldInertia = this.LocalInertia.Inverse();
			this.InertiaTensor = this.Orientation * this.WorldInertia * this.OrientationConjugate;
		}

		// direct set velocity
		public void SetVelocity(Vector3D velocity) {
			this.Momentum = velocity * this.Mass;
		}

		public void CopyFrom(RigidBody other) {
			this.LocalInertia = other.LocalInertia;

			this.Mass = other.Mass;
			this.Orientation = other.Orientation;

			this.Position = other.Position;

			this.InverseMass = other.InverseMass;
			this.OrientationConjugate = other.OrientationConjugate;
			this.WorldInertia = other.WorldInertia;
			this.InertiaTensor = other.InertiaTensor;

			this.AngularSpeed = other.AngularSpeed;
			this.Force = other.Force;
			this.Momentum = other.Momentum;
			this.AngularMomentum = other.AngularMomentum;
			this.Torque = other.Torque;

			this.IsAwake = other.IsAwake;
		}

		// Runs the forces
		public void IntegrateForces(double deltaTime) {
			// Force and torque act over deltaTime as impulses and are not cleared here. Calling
			// this before IntegrateMotion lets the motion step use the updated momentum.
			this.ApplyImpulse(this.Force * deltaTime);
			this.AngularMomentum = this.AngularMomentum + this.Torque * deltaTime;
		}

		public void IntegrateMotion(double deltaTime) {
			// Translation
			var previousPosition = this.Position;
			this.Position = this.Position + this.Momentum * this.InverseMass * deltaTime;
			if ((previousPosition - this.Position).Magnitude() > 100d) {
				Globals.TraceMessage("HUGE BODY TRANSLATION DELTA - SIM ERROR", null);
			}

			// Rotation
			// angular velocity from angular momentum
			Vector3D angularVelocity = this.InertiaTensor * this.AngularMomentum;
			// Squared rotation angle for this step; for example, |ω| = 2 and deltaTime = 0.01 give
			// 0.0004.
			double squaredAngle = angularVelocity.SqrMagnitude() * deltaTime * deltaTime;
			
			// The threshold is π squared. A step turning more than half a revolution zeroes the
			// angular momentum and leaves the orientation unchanged.
			if (squaredAngle > 9.869604400525171) {
				this.AngularMomentum = Vector3D.Zero;
			}
			else if (squaredAngle > 0d) {
				// The value Normalize returns is used as |ω|, and the vector then serves as the
				// rotation axis.
				double angle = angularVelocity.Normalize() * deltaTime;
				Matrix3 rotation = Matrix3.FromAxisAngle(angularVelocity, angle);
				this.Orientation = rotation * this.Orientation;
				// Repeated products let the matrix drift away from a pure rotation. Once its
				// determinant is more than 0.03 from 1, it is re-orthonormalized.
				if (MathUtil.Abs(this.Orientation.Determinant() - 1d) > 0.03) {
					this.Orientation.Orthonormalize();
				}
			}
			// This runs on every path, so InertiaTensor always matches the current orientation.
			this.OrientationConjugate = this.Orientation.Transposed();
			this.InertiaTensor = this.Orientation * this.WorldInertia * this.OrientationConjugate;



			var currentPosition = Position;
			double distance = currentPosition.Magnitude();
			// A position this far out is only traced and is left in place.
			if (distance >= 2000000) {
				Globals.TraceMessage("HUGE BODY TRANSLATION - SIM ERROR", null);
			}
		}
	}
}
