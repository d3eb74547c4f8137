/*
 * Base node of a drive tree. Each connection has up to two Outputs, and SetOutput links each
 * output's Parent back to this node. By default, Update walks the tree downward. Bind records the
 * VehicleController that subclasses read. Gain and Ratio are stored together with their
 * reciprocals, so subclasses can multiply instead of dividing.
 */
using System.Linq;
using Core;
using Mechanisms;

namespace Physics
{
    public class PoweredConnection
    {
        private const uint MaxOutputs = 2u;

        public PoweredConnection[] Outputs;

        public float Coupling;

        public PoweredConnection Parent;

        public float Speed;

        public float Force;

        protected float Gain;

        private float inverseGain;

        private float inverseRatio;

        private VehicleController boundState;

        protected float Ratio;

        public PoweredConnection()
        {
            // Gain and Ratio are assigned and then passed through SetGain and SetRatio, so the
            // inverse fields are filled too.
            this.Outputs = new PoweredConnection[MaxOutputs];
            this.Coupling = 0.5f;
            this.Gain = 1f;
            this.Ratio = 1f;
            this.SetGain(1f);
            this.SetRatio(1f);
        }

        public float GetInverseGain()
        {
            return this.inverseGain;
        }

        private void SetInverseGain(float value)
        {
            this.inverseGain = value;
        }

        public float GetInverseRatio()
        {
            return this.inverseRatio;
        }

        private void SetInverseRatio(float value)
        {
            this.inverseRatio = value;
        }

        public float GetGain()
        {
            return this.Gain;
        }

        /// <summary>
        /// A gain of 0 falls back to 1 with an inverse of 1. Otherwise the inverse is 1/gain; for
        /// example, 4 gives 0.25.
        /// </summary>
        public void SetGain(float gain)
        {
            if (gain == 0f)
            {
                this.Gain = 1f;
                this.SetInverseGain(1f);
                return;
            }
            this.Gain = gain;
            this.SetInverseGain(1f / gain);
        }

        public float GetRatio()
        {
            return this.Ratio;
        }

        /// <summary>
        /// Unlike SetGain, there is no zero check, so a ratio of 0 gives an infinite inverse under
        /// float division.
        /// </summary>
        public void SetRatio(float ratio)
        {
            this.Ratio = ratio;
            this.SetInverseRatio(1f / this.Ratio);
        }

        public VehicleController GetBoundState()
        {
            return this.boundState;
        }

        private void SetBoundState(VehicleController vehicle)
        {
            this.boundState = vehicle;
        }

        public virtual bool IsReady()
        {
            return true;
        }

        public virtual float Average(float deltaTime)
        {
            return 0f;
        }

        public virtual bool Bind(VehicleController vehicle)
        {
            this.SetBoundState(vehicle);
            return true;
        }

        public virtual void Reset()
        {
            this.Speed = 0f;
            this.Force = 0f;
        }

        /// <summary>
        /// Indices at or above MaxOutputs trigger an assertion and are ignored. A null output
        /// clears the slot without changing the Parent of whatever was there before.
        /// </summary>
        public void SetOutput(int index, PoweredConnection output)
        {
            if (index >= MaxOutputs)
            {
                Globals.AssertFail("Invalid index for output in PoweredConnection");
                return;
            }
            this.Outputs[index] = output;
            if (output != null)
            {
                output.Parent = this;
            }
        }

        public virtual void Update(float timeStep)
        {
            // Null slots are skipped, so a node with no outputs ends the recursion.
            foreach (PoweredConnection output in this.Outputs.Where(connection => connection != null))
            {
                output.Update(timeStep);
            }
        }
    }
}
