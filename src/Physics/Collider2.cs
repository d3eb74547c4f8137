namespace Physics
{
    using System.Collections.Generic;
    using Geometry;

    /// <summary>
    /// A body of the physics world as the game sees it. Its pose (BcM) is set by the game and handed to the engine
    /// before a step (LateUpdatePhysics), and read back from the engine after it (UpdatePhysics).
    /// </summary>
    public abstract class Collider2
    {
        /// <summary>
        /// All bits are set, so a body starts on every layer.
        /// </summary>
        public uint Layers = uint.MaxValue;

        /// <summary>Whether the last contact search found contacts (Bcm).</summary>
        public bool BcN;

        public List<Contact> Bcm = new List<Contact>();

        public Interpolator BcM = new Interpolator(true);

        private readonly AirModel shape;

        private readonly bool affectedByGravity;

        private readonly bool excluded;

        private bool active = true;

        private KeyedSample sample;

        /// <summary>
        /// Shape, gravity and exclusion are fixed for the body's life. Only the active flag and the
        /// attached sample change.
        /// </summary>
        protected Collider2(AirModel shape, bool affectedByGravity, bool excluded)
        {
            this.shape = shape;
            this.affectedByGravity = affectedByGravity;
            this.excluded = excluded;
        }

        public bool F() { return this.affectedByGravity; }

        /// <summary>Whether the body stays out of the engine's world (only searched for contacts).</summary>
        public bool e() { return this.excluded; }

        /// <summary>The surface sample the body is attached to.</summary>
        public KeyedSample f() { return this.sample; }

        public bool IsActive { get { return this.active; } }

        public virtual void AttachTo(KeyedSample sample)
        {
            this.sample = sample;
        }

        public virtual void SetActive(bool active)
        {
            this.active = active;
        }

        /// <summary>Hands the pose the game set to the engine.</summary>
        public void g()
        {
            this.SetPose(this.BcM.CurrentPosition(), this.BcM.CurrentRotation());
            this.BcM.Reset();
        }

        public virtual void LateUpdatePhysics()
        {
            // The pose is only handed to the engine when the game changed the position or
            // rotation.
            if (this.BcM.PositionDirty || this.BcM.RotationDirty)
            {
                this.g();
            }
        }

        public virtual void UpdatePhysics()
        {
            // This runs after a step and pushes the engine's pose into BcM, so the game reads the
            // simulated result.
            this.BcM.PushPose(this.GetCenter(), this.GetRotation());
        }

        public Vector3D D() { return this.GetVelocity(); }

        /// <summary>The velocity of a world point of the body.</summary>
        public Vector3D a(Vector3D point) { return this.LocalToWorld(point); }

        public void c(Vector3D velocity) { this.SetLinearVelocity(velocity); }

        public void B(Vector3D force) { this.SetForce(force); }

        /// <summary>
        /// true locks the body and false unlocks it.
        /// </summary>
        public void a(bool locked)
        {
            if (locked)
            {
                this.Lock();
            }
            else
            {
                this.Unlock();
            }
        }

        /// <summary>Pushes the body with a force at a world point.</summary>
        public void A(Vector3D point, Vector3D force) { this.SetRange(point, force); }

        public abstract void Lock();
        public abstract void Unlock();
        public abstract void SetPosition(Vector3D force);
        public abstract void UpdateVelocity(Vector3D point, Vector3D force);
        public abstract void SetRange(Vector3D point, Vector3D force);
        public abstract Vector3D GetPosition();
        public abstract double GetMass();
        public abstract Vector3D LocalToWorld(Vector3D point);
        protected abstract Vector3D GetCenter();
        protected abstract DoubleQuaternion GetRotation();
        public abstract Vector3D GetVelocity();
        public abstract bool IsSleeping();
        public abstract void SetFixed(bool isFixed);
        public abstract void SetCenter(Vector3D center);
        public abstract void SetMass(double mass);
        public abstract void SetLinearVelocity(Vector3D velocity);
        public abstract void SetBounds(double lowerBound, double upperBound);
        public abstract void SetAngle(double angle);
        public abstract void SetRotationAround(double angle, Vector3D axis);
        protected abstract void SetPose(Vector3D position, DoubleQuaternion rotation);
        protected abstract void SetOrigin(Vector3D origin);
        public abstract void SetScale(double scale);
        protected abstract void SetRotation(DoubleQuaternion rotation);
        public abstract void SetForce(Vector3D force);
    }
}
