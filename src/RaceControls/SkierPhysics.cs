/*
 * A RaceController variant with crash limit 0.4 whose crash check never reports a crash. Its flag
 * validation always passes, its Update only records time, and its speed sample is the spline
 * length at the current world position.
 */
namespace RaceControls
{
    public class SkierPhysics : RaceController
    {
        public SkierPhysics()
        {
            this.CrashLimit = 0.4;
        }

        public override bool CheckCrashes()
        {
            return false;
        }

        public override bool ValidateFlags()
        {
            return true;
        }
        public override void Update()
        {
            this.RecordTime();
        }

        public override double ComputeSpeedSample()
        {
            return this.World.Spline.GetLengthFromPosition(this.World.GetCurrentPosition(), false);
        }
    }
}
