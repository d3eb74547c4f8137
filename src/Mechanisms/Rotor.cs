/*
 * Models a rotor as a PoweredConnection whose spin comes from applied forces and is integrated
 * each step. Attach ties it to an AverageConnection and a chassis, takes gain and ratio from the
 * chassis and binds to the connection's vehicle. ApplyForce then adds torque along the frame axis
 * to Speed, and Step turns Speed into angular velocity and a wrapped Angle. GetFrame rotates the
 * vehicle orientation about Y by the connection's angle.
 */
using System;
using Core;
using Scheduling;
using Geometry;
using Physics;

namespace Mechanisms
{
    public class Rotor : PoweredConnection
    {
        public struct RotorState
        {
            public float Speed;

            public Vector3D Position;

            public Vector3D Velocity;

            public bool Locked;

            public float Time;

            public float Force;

            /// <summary>
            /// Blends every field except Locked, which keeps this struct's value, then normalizes
            /// Position. For t = 0.25, a Speed going from 2 to 6 becomes 3.
            /// </summary>
            public void Lerp(RotorState from, Rotor.RotorState to, float t)
            {
                this.Time = from.Time * (1f - t) + to.Time * t;
                this.Speed = from.Speed * (1f - t) + to.Speed * t;
                this.Force = from.Force * (1f - t) + to.Force * t;
                this.Velocity = from.Velocity * (1f - t) + to.Velocity * t;
                this.Position = from.Position * (1f - t) + to.Position * t;
                this.Position.Normalize();
            }
        }

        public float Angle;

        public float AngularVelocity;

        public Vector3D Center;

        public float Torque;

        public float Friction;

        public JointState Axle;

        private ChassisSpec chassis;

        private float elapsedTime;

        private bool active;

        private AverageConnection connection;

        protected Matrix3 Frame;

        protected float RestAngle;

        public Vector3D Anchor;

        public float Drag;

        public float Inertia;

        public bool IsClockwise;

        public Rotor()
        {
            this.Reset();
        }

        public ChassisSpec GetChassis()
        {
            return this.chassis;
        }

        protected void SetChassis(ChassisSpec value)
        {
            this.chassis = value;
        }

        public float GetElapsedTime()
        {
            return this.elapsedTime;
        }

        protected void SetElapsedTime(float value)
        {
            this.elapsedTime = value;
        }

        /// <summary>
        /// Returns RestAngle rather than the base Gain, and 0 while inactive.
        /// </summary>
        public float GetGain()
        {
            if (!this.IsActive())
            {
                return 0f;
            }
            return this.RestAngle;
        }

        public bool IsActive()
        {
            return this.active;
        }

        protected void SetActive(bool value)
        {
            this.active = value;
        }

        /// <summary>
        /// Clears the cached connection as a side effect. Until Attach runs again, the float
        /// GetBoundState returns 0 and GetFrame returns the plain orientation.
        /// </summary>
        public override bool IsReady()
        {
            this.connection = null;
            return base.IsReady();
        }

        public override void Reset()
        {
            this.AngularVelocity = 0f;
            this.Angle = 0f;
            this.Torque = 0f;
            this.Inertia = 0f;
            this.Drag = 0f;
            this.Friction = 0f;
            this.SetActive(false);
            this.RestAngle = 0f;
            base.Reset();
        }

        /// <summary>
        /// The torque is the cross product of the lever arm from Center with the force, projected
        /// on row 0 of Frame. For arm (0,1,0), force (0,0,2) and axis (1,0,0), the torque is
        /// (2,0,0) and Speed grows by 2. Always returns true.
        /// </summary>
        public virtual bool ApplyForce(Vector3D point, Vector3D force)
        {
            base.GetBoundState().Body.UpdateVelocity(point, force);
            Matrix3 frame = this.Frame;
            Vector3D axis = frame.GetRow(0);
            Vector3D center = this.Center;
            Vector3D arm = point - center;
            Vector3D torque = Vector3D.Cross(arm, force);
            float spin = (float)Vector3D.Dot(torque, axis);
            this.Speed += spin;
            return true;
        }

        public virtual bool TryGetEndpoints(float time, out Vector3D start, out Vector3D end)
        {
            start = Vector3D.Zero;
            end = Vector3D.Zero;
            return false;
        }

        /// <summary>
        /// Returns the connection's angle in radians from AverageConnection.IsReady, or 0 when no
        /// connection is stored.
        /// </summary>
        public float GetBoundState()
        {
            if (this.connection == null)
            {
                return 0f;
            }
            return this.connection.IsReady();
        }

        protected Matrix3 GetFrame()
        {
            Matrix3 orientation = base.GetBoundState().Orientation;
            float angle = this.GetBoundState();
            if (angle == 0f)
            {
                return orientation;
            }
            Matrix3 steering = Matrix3.RotationAroundAxis(Vector3D.UnitY, this.GetBoundState());
            return steering * orientation;
        }

        /// <summary>
        /// The connection must be stored first, because Bind reads its vehicle. A MaxSteerAngle of
        /// 0 leaves the gain at 1 through SetGain's guard.
        /// </summary>
        public virtual bool Attach(AverageConnection parentConnection, ChassisSpec chassisSpec)
        {
            this.connection = parentConnection;
            this.SetChassis(chassisSpec);
            base.Parent = parentConnection;
            this.SetGain(this.GetChassis().MaxSteerAngle);
            this.SetRatio(this.GetChassis().Wheelbase);
            return base.Bind(this.connection.GetBoundState());
        }

        public void Step(float deltaTime)
        {
            // Speed is scaled by both inverses before integration. For example, Speed 4 with gain
            // 2 and ratio 2 over 0.5 s adds 0.5 to AngularVelocity.
            this.AngularVelocity += this.Speed * base.GetInverseGain() * base.GetInverseRatio() * deltaTime;
            this.Angle += this.AngularVelocity * deltaTime;
            base.Force = this.AngularVelocity;
            // Reduces Angle modulo 2π, adding one full turn between the two remainders so that
            // negative angles are shifted before the final reduction.
            this.Angle = (float)MathUtil.Remainder(MathUtil.Remainder((double)this.Angle, 6.283185307) + 6.283185307, 6.283185307);
        }
    }
}
