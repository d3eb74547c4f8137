/*
 * Base for a physics backend. It keeps the list of registered colliders, a fixed-rate step
 * counter, and the collision mask and filter callback that subclasses apply in their Cast and
 * Raycast implementations. Subclasses call UpdateObjects and LateUpdateObjects to drive each
 * collider in registration order. They call SetStepRate before relying on time, because
 * ElapsedTime is derived from stepCount and StepDuration.
 */
namespace Physics
{
    using Core;
    using Geometry;
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class PhysicsManager
    {
        public PhysicsConfig Config;
        public int stepCount;
        protected uint collisionMask;
        protected FilterDelegate filterCallback;
        private readonly List<Collider2> objects = new List<Collider2>();
        private double stepRate;
        private double stepDuration;

        protected PhysicsManager()
        {
        }

        /// <summary>
        /// Null is asserted and not stored. The list allows duplicates, so an object added twice is
        /// updated twice per pass.
        /// </summary>
        public virtual void AddObject(Collider2 physicsObject)
        {
            if (physicsObject != null)
            {
                this.objects.Add(physicsObject);
            }
            else
            {
                Globals.AssertFail("AddPhysicsObject: physicsObject = null");
            }
        }

        public abstract Collider2 Cast(AirModel model, bool primaryFlag, bool secondaryFlag = false);
        public virtual void OnObjectAdded(Collider2 physicsObject)
        {
        }

        /// <summary>
        /// Iterates from the end so that each removal through the virtual RemoveObject does not
        /// shift entries not yet visited. If an override leaves entries in place, they are reported
        /// and cleared anyway.
        /// </summary>
        public virtual bool Close()
        {
            for (int i = this.objects.Count - 1; i >= 0; i--)
            {
                this.RemoveObject(this.objects[i]);
            }
            if (this.objects.Count > 0)
            {
                Globals.WarnMessage("Not all physic objects could be deleted in PhysicManager.Close", null);
                this.objects.Clear();
            }
            return true;
        }

        /// <summary>
        /// Accepts an object when it is null or shares a bit with collisionMask, and when no
        /// callback is set or the callback agrees. Example: Layers 0b0100 passes mask 0b0110;
        /// against mask 0b0001 it fails, and the callback is not called.
        /// </summary>
        protected bool FilterObject(Collider2 physicsObject, Vector3D position, double distance)
        {
            return (((physicsObject == null) || ((physicsObject.Layers & this.collisionMask) != 0L)) && ((this.filterCallback == null) || this.filterCallback(physicsObject, position, distance)));
        }

        public abstract bool Raycast(out JointState hit, Vector3D from, Vector3D to, uint mask, FilterDelegate filter, bool option = true);
        public virtual bool IsReady()
        {
            return true;
        }

        /// <summary>
        /// Uses foreach over the list, so adding or removing objects from inside UpdatePhysics
        /// throws InvalidOperationException.
        /// </summary>
        protected void UpdateObjects()
        {
            foreach (Collider2 physicsObject in this.objects)
            {
                physicsObject.UpdatePhysics();
            }
        }

        protected void LateUpdateObjects()
        {
            foreach (Collider2 physicsObject in this.objects)
            {
                physicsObject.LateUpdatePhysics();
            }
        }

        /// <summary>
        /// List.Remove drops only the first occurrence of a duplicated object.
        /// </summary>
        public virtual void RemoveObject(Collider2 physicsObject)
        {
            if (physicsObject != null)
            {
                this.objects.Remove(physicsObject);
            }
            else
            {
                Globals.AssertFail("RemovePhysicsObject: physicsObject = null");
            }
        }

        public virtual bool Reset()
        {
            return true;
        }

        public virtual void Step()
        {
            this.stepCount++;
        }

        public double StepRate
        {
            get
            {
                return this.stepRate;
            }
            private set
            {
                this.stepRate = value;
            }
        }

        /// <summary>
        /// Example: rate 50 gives a duration of 0.02, so 150 steps read as 3.0, and setting 1.03
        /// truncates to 51 steps. Before SetStepRate, StepDuration is 0 and reads give 0.
        /// </summary>
        public double ElapsedTime
        {
            get
            {
                return (this.stepCount * this.StepDuration);
            }
            set
            {
                this.stepCount = (int) (value / this.StepDuration);
            }
        }

        public double StepDuration
        {
            get
            {
                return this.stepDuration;
            }
            private set
            {
                this.stepDuration = value;
            }
        }

        protected void SetStepRate(double rate)
        {
            this.StepRate = rate;
            this.StepDuration = 1.0 / this.StepRate;
        }

        /// <summary>
        /// Shorthand overloads use every mask bit and no filter callback.
        /// </summary>
        public bool Raycast(out JointState hit, Vector3D from, Vector3D to, bool option = true)
        {
            return this.Raycast(out hit, from, to, uint.MaxValue, null, option);
        }

        public bool Raycast(out JointState hit, Vector3D from, Vector3D to, uint mask, bool option = true)
        {
            return this.Raycast(out hit, from, to, mask, null, option);
        }

        public delegate bool FilterDelegate(Collider2 physicsObject, Vector3D position, double distance);
    }
}
