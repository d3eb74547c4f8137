namespace SpatialGrid
{
    using System.Collections.Generic;

    /// <summary>
    /// The world of the physics engine: its bodies, gravity and damping, stepped by A(timestep, multithread).
    /// </summary>
    public class PhysicsScene
    {
        /// <summary>How deep bodies may sink into each other before contacts push them apart (b sets it).</summary>
        public class Settings
        {
            public double AllowedPenetration;

            public void b(double value) { this.AllowedPenetration = value; }
        }

        /// <summary>
        /// The default gravity is 9.81 along negative y.
        /// </summary>
        public PhysVector Gravity = new PhysVector(0.0, -9.81, 0.0);

        private readonly List<ColliderShape> bodies = new List<ColliderShape>();
        private readonly PhysicsWorld collision;
        private readonly Settings settings = new Settings();
        /// <summary>
        /// By default a damped body keeps 85% of its velocity each second.
        /// </summary>
        private double angularDamping = 0.85;
        private double linearDamping = 0.85;

        public PhysicsScene(PhysicsWorld collision)
        {
            this.collision = collision;
        }

        public void a(ColliderShape body)
        {
            // The body is kept both here and in the collision world; removing it with A keeps the
            // two lists in step.
            this.bodies.Add(body);
            this.collision.Add(body);
        }

        public void A(ColliderShape body)
        {
            // List.Remove takes out only the first occurrence, so a body added twice stays once.
            this.bodies.Remove(body);
            this.collision.Remove(body);
        }

        public List<ColliderShape> b() { return this.bodies; }

        public Settings B() { return this.settings; }

        public void d()
        {
            // Each body leaves the collision world before the list is emptied.
            foreach (ColliderShape body in this.bodies)
            {
                this.collision.Remove(body);
            }
            this.bodies.Clear();
        }

        /// <summary>The share of angular and of linear velocity that damped bodies keep each second.</summary>
        public void A(double angularDamping, double linearDamping)
        {
            this.angularDamping = angularDamping;
            this.linearDamping = linearDamping;
        }

        public void A(double timestep, bool multithread)
        {
            // The step only integrates each body in list order; this loop resolves no contacts.
            foreach (ColliderShape body in this.bodies)
            {
                body.Integrate(timestep, this.Gravity, this.angularDamping, this.linearDamping);
            }
        }
    }
}
