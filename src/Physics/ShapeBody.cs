/*
 * Wraps a ColliderShape made from a Jf shape's Bce and exposes it through Collider2's overrides,
 * using PhysicsConverter to move between Vector3D, DoubleQuaternion and the internal types. The
 * constructor builds a compound or Jl shape on demand before reading its Bce. If the shape is not
 * a Jf or has no Bce, Body stays null: every override then does nothing or returns a zero or
 * default value, though SetActive and AttachTo still reach the base class. The PhysicsScene passed
 * in is used only by SetBounds.
 */
using Geometry;
using SpatialGrid;
using Core;

namespace Physics
{
    public class ShapeBody : Collider2
    {
        public ColliderShape Body;

        private PhysicsScene scene;
        public ShapeBody(AirModel shape, bool primaryFlag, PhysicsScene scene, bool secondaryFlag) : base(shape, primaryFlag, secondaryFlag)
        {
            this.scene = scene;
            if (shape is Jf)
            {
                Jf baseShape = shape as Jf;
                // A CompoundShape has no Bce until Build runs, so it is built here. One with no
                // parts still ends up without a Bce and is reported below.
                if (baseShape is CompoundShape)
                {
                    CompoundShape compound = baseShape as CompoundShape;
                    if (compound.Bce == null)
                    {
                        compound.Build();
                    }
                }
                if (baseShape is Jl)
                {
                    Jl trimesh = baseShape as Jl;
                    // A Jl shape likewise has A called on it when its Bce is null.
                    if (trimesh.Bce == null)
                    {
                        trimesh.A();
                    }
                }
                if (baseShape.Bce != null)
                {
                    // The new collider is configured with this.F() and the ColliderShape.dk.abI
                    // mode, the same mode SetBounds starts from. When f() is not null, its Value
                    // is passed to e().a, as AttachTo does with a sample's Value.
                    this.Body = new ColliderShape(baseShape.Bce);
                    this.Body.B(this.F());
                    this.Body.A(ColliderShape.dk.abI);
                    if (this.f() != null)
                    {
                        this.Body.e().a(this.f().Value);
                        return;
                    }
                }
                else
                {
                    Globals.ReportError("jShape.mShape is null", null);
                }
            }
        }

        public override void Lock()
        {
            if (this.Body != null)
            {
                this.Body.a(true);
            }
        }

        public override void Unlock()
        {
            if (this.Body != null)
            {
                this.Body.a(false);
            }
        }

        public override void SetPosition(Vector3D position)
        {
            if (this.Body != null)
            {
                this.Body.a(PhysicsConverter.ToInternalVector(position));
            }
        }

        public override void UpdateVelocity(Vector3D start, Vector3D end)
        {
            if (this.Body != null)
            {
                // The offset of start from the center that GetCenter reads is taken before
                // SetPosition moves the body to end. That offset and end are then combined through
                // PhysVector.c and passed to B.
                PhysVector target = PhysicsConverter.ToInternalVector(start);
                PhysVector delta = target - this.Body.H();
                this.SetPosition(end);
                this.Body.B(PhysVector.c(delta, PhysicsConverter.ToInternalVector(end)));
            }
        }

        public override void SetRange(Vector3D first, Vector3D second)
        {
            if (this.Body != null)
            {
                this.Body.A(PhysicsConverter.ToInternalVector(first), PhysicsConverter.ToInternalVector(second));
            }
        }

        public override Vector3D GetPosition()
        {
            if (this.Body != null)
            {
                return PhysicsConverter.FromInternalVector(this.Body.g());
            }
            return Vector3D.Zero;
        }

        public override double GetMass()
        {
            if (this.Body != null)
            {
                return this.Body.l();
            }
            return 0.0;
        }

        /// <summary>
        /// Returns the GetVelocity value plus the cross product of the GetPosition value with the
        /// point's offset from the center. With velocity (1,0,0), position (0,0,1) and offset
        /// (1,0,0), the result is (1,1,0).
        /// </summary>
        public override Vector3D LocalToWorld(Vector3D point)
        {
            if (this.Body != null)
            {
                Vector3D offset = point - PhysicsConverter.FromInternalVector(this.Body.H());
                Vector3D velocity = PhysicsConverter.FromInternalVector(this.Body.G());
                Vector3D position = PhysicsConverter.FromInternalVector(this.Body.g());
                return velocity + Vector3D.Cross(position, offset);
            }
            return Vector3D.Zero;
        }

        protected override Vector3D GetCenter()
        {
            if (this.Body != null)
            {
                return PhysicsConverter.FromInternalVector(this.Body.H());
            }
            return Vector3D.Zero;
        }

        protected override DoubleQuaternion GetRotation()
        {
            if (this.Body != null)
            {
                return PhysicsConverter.PoseToRotation(this.Body.h());
            }
            // Without a body this is the all-zero quaternion, not the identity (0,0,0,1) that
            // ShapePlacement uses.
            return default(DoubleQuaternion);
        }

        public override Vector3D GetVelocity()
        {
            if (this.Body != null)
            {
                return PhysicsConverter.FromInternalVector(this.Body.G());
            }
            return Vector3D.Zero;
        }

        public override bool IsSleeping()
        {
            return this.Body != null && this.Body.b();
        }

        public override void SetFixed(bool isFixed)
        {
            if (this.Body != null)
            {
                this.Body.c(isFixed);
            }
        }

        public override void SetCenter(Vector3D center)
        {
            if (this.Body != null)
            {
                this.Body.C(PhysicsConverter.ToInternalVector(center));
            }
        }

        public override void SetMass(double mass)
        {
            if (this.Body != null)
            {
                this.Body.A(mass);
            }
        }

        public override void SetLinearVelocity(Vector3D velocity)
        {
            if (this.Body != null)
            {
                this.Body.D(PhysicsConverter.ToInternalVector(velocity));
            }
        }

        public override void SetBounds(double lowerBound, double upperBound)
        {
            if (this.Body != null)
            {
                // The mode is first reset to abI. It becomes abi when upperBound is positive, or
                // else abJ when only lowerBound is positive: (0, 5) picks abi, (3, 0) picks abJ
                // and (0, 0) keeps abI. The scene receives upperBound before lowerBound.
                this.Body.A(ColliderShape.dk.abI);
                if (upperBound > 0.0)
                {
                    this.Body.A(ColliderShape.dk.abi);
                }
                else
                {
                    if (lowerBound > 0.0)
                    {
                        this.Body.A(ColliderShape.dk.abJ);
                    }
                }
                this.scene.A(upperBound, lowerBound);
            }
        }

        public override void SetActive(bool active)
        {
            // The base state is updated even when there is no body.
            base.SetActive(active);
            if (this.Body != null)
            {
                this.Body.b(active);
            }
        }

        public override void SetAngle(double angle)
        {
            if (this.Body != null)
            {
                // The axis comes from Bcl.A(angle) and is then applied exactly as
                // SetRotationAround does.
                Vector3D axis = Bcl.A(angle);
                PhysTransform pose = PhysicsConverter.ToPose(PhysicsConverter.ToInternalVector(axis));
                this.Body.A(pose, angle, false);
            }
        }

        public override void SetRotationAround(double angle, Vector3D axis)
        {
            if (this.Body != null)
            {
                PhysTransform pose = PhysicsConverter.ToPose(PhysicsConverter.ToInternalVector(axis));
                this.Body.A(pose, angle, false);
            }
        }

        public override void AttachTo(KeyedSample sample)
        {
            if (this.Body != null)
            {
                // Passes the sample's Value to both e().a and e().B, whereas the constructor sets
                // only e().a. The base class is notified even when there is no body.
                this.Body.e().a(sample.Value);
                this.Body.e().B(sample.Value);
            }
            base.AttachTo(sample);
        }

        protected override void SetPose(Vector3D position, DoubleQuaternion rotation)
        {
            if (this.Body != null)
            {
                // Position is set before rotation; SetOrigin and SetRotation each perform one half
                // of this.
                this.Body.c(PhysicsConverter.ToInternalVector(position));
                this.Body.A(PhysicsConverter.RotationToPose(rotation));
            }
        }

        protected override void SetOrigin(Vector3D origin)
        {
            if (this.Body != null)
            {
                this.Body.c(PhysicsConverter.ToInternalVector(origin));
            }
        }

        public override void SetScale(double scale)
        {
            if (this.Body != null)
            {
                this.Body.e().A(scale);
            }
        }

        protected override void SetRotation(DoubleQuaternion rotation)
        {
            if (this.Body != null)
            {
                this.Body.A(PhysicsConverter.RotationToPose(rotation));
            }
        }

        public override void SetForce(Vector3D force)
        {
            if (this.Body != null)
            {
                this.Body.b(PhysicsConverter.ToInternalVector(force));
            }
        }
    }
}
