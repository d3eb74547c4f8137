using System.Collections.Generic;
using App.Serialization;
using Physics;
using RaceControls;

namespace Skiing
{
    /// <summary>
    /// One lane of a track: its index (qH), its track curve (qI), its gates (qg) and the gate poles as obstacles of the physics world.
    /// </summary>
    public class PhysicLane
    {
        /// <summary>
        /// Radius of every gate pole circle, in the physics world's units.
        /// </summary>
        private const double PoleRadius = 0.05;

        public int qH;

        public SplineCurve qI;

        public List<TrackSegment> qg;

        private PhysicsManager physic;

        private List<Collider2> poles = new List<Collider2>();

        public PhysicLane(PhysicsManager physic, int index)
        {
            this.physic = physic;
            this.qH = index;
        }

        /// <summary>Hands the poles' poses to the physics world.</summary>
        public void A()
        {
            foreach (Collider2 pole in this.poles)
            {
                pole.LateUpdatePhysics();
            }
        }

        /// <summary>Puts a pole at both ends of every gate into the physics world.</summary>
        public void B()
        {
            // A lane without gates gets no poles, so A then iterates an empty list.
            if (this.qg == null)
            {
                return;
            }
            foreach (TrackSegment gate in this.qg)
            {
                this.AddPole(gate.GetStart());
                this.AddPole(gate.GetEnd());
            }
        }

        private void AddPole(Geometry.Vector3D position)
        {
            // Each pole is a circle of PoleRadius placed at one end of a gate. The body is cast to
            // Collider2 before it is attached and registered.
            Collider2 pole = this.physic.Cast(this.physic.Config.CreateCompound(this.physic.Config.CreateCircle(PoleRadius), position, new Geometry.DoubleQuaternion(0.0, 0.0, 0.0, 1.0)), false);
            pole.AttachTo(new KeyedSample(1, 1.0));
            this.physic.AddObject(pole);
            // Poles are kept so A can update them. Calling B again adds another pole per gate end,
            // because nothing here clears this list.
            this.poles.Add(pole);
        }
    }
}
