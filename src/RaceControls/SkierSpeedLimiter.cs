/*
 * Triples SpeedScale and lowers each positive base score by 0.25, never below zero; e.g. 0.6
 * becomes 0.35 and 0.1 becomes 0.
 */
namespace RaceControls
{
    public class SkierSpeedLimiter : RaceController
    {
        public SkierSpeedLimiter()
        {
            SpeedScale = 3.0;
        }
        public override double SampleScore()
        {
            double score = base.SampleScore();
            if (score > 0.0)
            {
                score = Scheduling.MathUtil.Max(0.0, score - 0.25);
            }
            return score;
        }
    }
}
