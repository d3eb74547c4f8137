namespace SpatialGrid
{
    using System;
    using CollisionDetection;

    /// <summary>
    /// A rigid body of the physics engine: a shape with a pose, velocities, a mass and the forces of the coming step.
    /// </summary>
    public class ColliderShape
    {
        /// <summary>Which velocities the world's damping slows: none (abI), the angular (abi) or the linear one (abJ).</summary>
        public enum dk
        {
            abI,
            abi,
            abJ
        }

        /// <summary>The surface of a body: friction at rest (a), sliding friction (B) and bounce (A).</summary>
        public class Material
        {
            public double StaticFriction;
            public double KineticFriction;
            public double Restitution;

            public void a(double value) { this.StaticFriction = value; }

            public void B(double value) { this.KineticFriction = value; }

            public void A(double value) { this.Restitution = value; }
        }

        /// <summary>The world box around the body.</summary>
        public TriangleBuffer aBW;

        private readonly SweepShape shape;
        private readonly Material material = new Material();
        private PhysVector position;
        /// <summary>
        /// A new body starts with the identity orientation.
        /// </summary>
        private PhysTransform orientation = PhysTransform.aCH;
        private PhysVector linearVelocity;
        private PhysVector angularVelocity;
        private PhysVector force;
        private PhysVector torque;
        /// <summary>
        /// Integrate divides by the mass, so it must not be zero.
        /// </summary>
        private double mass = 1.0;
        private bool isStatic;
        private bool affectedByGravity;
        private bool active = true;
        private bool ignored;
        private dk damping;

        public ColliderShape(SweepShape shape)
        {
            this.shape = shape;
            // The box is built here so aBW is valid before the first step or pose change.
            this.UpdateBox();
        }

        public SweepShape d() { return this.shape; }

        public TriangleBuffer a() { return this.aBW; }

        public PhysVector H() { return this.position; }

        public PhysTransform h() { return this.orientation; }

        public PhysVector G() { return this.linearVelocity; }

        public PhysVector g() { return this.angularVelocity; }

        public double l() { return this.mass; }

        /// <summary>Whether the body sleeps (takes no part in the steps).</summary>
        public bool b() { return !this.active; }

        /// <summary>Whether rays and contact searches pass through the body.</summary>
        public bool i() { return this.ignored; }

        public Material e() { return this.material; }

        public bool IsStatic { get { return this.isStatic; } }

        public bool AffectedByGravity { get { return this.affectedByGravity; } }

        public dk Damping { get { return this.damping; } }

        public void B(bool affectedByGravity) { this.affectedByGravity = affectedByGravity; }

        public void A(dk damping) { this.damping = damping; }

        public void a(bool ignored) { this.ignored = ignored; }

        public void b(bool active) { this.active = active; }

        public void c(bool isStatic)
        {
            this.isStatic = isStatic;
            // Integrate skips static bodies, so the velocities are zeroed to keep them at rest.
            if (isStatic)
            {
                this.linearVelocity = new PhysVector(0.0, 0.0, 0.0);
                this.angularVelocity = this.linearVelocity;
            }
        }

        public void A(double mass) { this.mass = mass; }

        /// <summary>Adds a force through the centre of mass.</summary>
        public void a(PhysVector force) { this.force = this.force + force; }

        /// <summary>Sets the force of the coming step.</summary>
        public void b(PhysVector force) { this.force = force; }

        /// <summary>Adds a torque.</summary>
        public void B(PhysVector torque) { this.torque = this.torque + torque; }

        /// <summary>Adds a force at a world point: the force and its torque about the centre.</summary>
        public void A(PhysVector point, PhysVector force)
        {
            this.a(force);
            // The torque is r × F with r measured from the body's position, e.g. point (1,0,0)
            // from the centre and force (0,1,0) give torque (0,0,1).
            this.B(PhysVector.c(point - this.position, force));
        }

        public void C(PhysVector position)
        {
            this.position = position;
            this.UpdateBox();
        }

        public void c(PhysVector position) { this.C(position); }

        public void D(PhysVector velocity) { this.linearVelocity = velocity; }

        public void A(PhysTransform orientation)
        {
            this.orientation = orientation;
            this.UpdateBox();
        }

        /// <summary>Turns the body by the angle about the axis on the pose's diagonal, from where it is or from no turn.</summary>
        public void A(PhysTransform axisPose, double angle, bool relative)
        {
            // The axis is the pose's diagonal, normalized.
            PhysVector axis = new PhysVector(axisPose.aCC, axisPose.aCE, axisPose.aCG).Normalized();
            double sin = Math.Sin(angle * 0.5);
            // Quaternion (axis·sin(θ/2), cos(θ/2)); e.g. θ = π about (0,0,1) gives (0,0,1,0).
            PhysTransform turn = PhysTransform.A(new dS(axis.aCZ * sin, axis.aCz * sin, axis.acA * sin, Math.Cos(angle * 0.5)));
            // With row vectors, orientation·turn applies the current pose first and then the turn.
            this.A(relative ? this.orientation * turn : turn);
        }

        /// <summary>One step of the world: forces change the velocities, the velocities the pose.</summary>
        public void Integrate(double timestep, PhysVector gravity, double angularDamping, double linearDamping)
        {
            // A static or sleeping body also keeps its force and torque, which are applied at the
            // first step after it wakes.
            if (this.isStatic || !this.active)
            {
                return;
            }
            PhysVector acceleration = this.force * (1.0 / this.mass);
            if (this.affectedByGravity)
            {
                acceleration = acceleration + gravity;
            }
            this.linearVelocity = this.linearVelocity + acceleration * timestep;
            // The mass stands in for the inertia, so the same torque turns a heavier body more
            // slowly.
            this.angularVelocity = this.angularVelocity + this.torque * (timestep / this.mass);
            // Only one kind of damping applies. The factor is damping^timestep, e.g. 0.85 over 0.5
            // s keeps about 92% of the velocity.
            if (this.damping == dk.abi)
            {
                this.angularVelocity = this.angularVelocity * Math.Pow(angularDamping, timestep);
            }
            else if (this.damping == dk.abJ)
            {
                this.linearVelocity = this.linearVelocity * Math.Pow(linearDamping, timestep);
            }
            // The position uses the velocity already updated in this step.
            this.position = this.position + this.linearVelocity * timestep;
            double speed = this.angularVelocity.Length();
            // Below this speed there is no turn, which also avoids dividing by a near-zero speed.
            if (speed > 1E-12)
            {
                // The turn angle is speed·timestep; scaling by sin(angle/2)/speed gives the
                // quaternion's vector part.
                PhysVector axis = this.angularVelocity * (Math.Sin(0.5 * speed * timestep) / speed);
                this.orientation = this.orientation * PhysTransform.A(new dS(axis.aCZ, axis.aCz, axis.acA, Math.Cos(0.5 * speed * timestep)));
            }
            // Forces last for one step only, so a steady push must be added before every step.
            this.force = new PhysVector(0.0, 0.0, 0.0);
            this.torque = this.force;
            this.UpdateBox();
        }

        private void UpdateBox()
        {
            // This is the box of the rotated shape, moved by the position below.
            this.shape.GetBoundingBox(ref this.orientation, out this.aBW);
            this.aBW.abK = this.aBW.abK + this.position;
            this.aBW.abk = this.aBW.abk + this.position;
        }
    }
}
