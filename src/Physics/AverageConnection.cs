/*
 * Passes a parent's motion to two Rotor outputs and averages their forces back. It also reports an
 * angle derived from the bound vehicle's travel.
 */
using Mechanisms;

namespace Physics
{
    public class AverageConnection : PoweredConnection
    {
        public bool IsReversed;

        public bool IsLocked;

        public float Gearing;

        public float Scale = 1f;

        public AverageConnection()
        {
        }

        /// <summary>
        /// Averages Force over the non-null outputs, stores the result and returns it divided by
        /// Scale. Forces 4 and 2 with Scale 2 store 3 and return 1.5.
        /// </summary>
        public override float Average(float deltaTime)
        {
            float total = 0f;
            int count = 0;
            for (int i = 0; i < 2; i++)
            {
                PoweredConnection output = this.Outputs[i];
                if (output != null)
                {
                    total += output.Force;
                    count++;
                }
            }
            total /= count;
            this.Force = total;
            return total / this.Scale;
        }

        public override void Update(float timeStep)
        {
            // Replaces the base recursion: outputs are not updated here. Each Rotor output gains
            // Speed times its Coupling, which is 5 for Speed 10 and the default 0.5.
            this.Speed = this.Parent.Speed / this.Scale;
            this.Force = this.Parent.Force * this.Scale;
            for (int i = 0; i < 2; i++)
            {
                PoweredConnection output = this.Outputs[i];
                if (output != null && output is Rotor)
                {
                    Rotor rotor = output as Rotor;
                    float share = this.Speed * rotor.Coupling;
                    rotor.Speed += share;
                }
            }
        }

        public float IsReady()
        {
            // Converts TravelDistance from degrees to radians and multiplies it by Gearing.
            return (float)(this.GetBoundState().TravelDistance * 0.017453292519444445 * this.Gearing);
        }

        public void ConnectOutputs(Rotor first, Rotor second)
        {
            this.SetOutput(0, first);
            this.SetOutput(1, second);
        }
    }
}
