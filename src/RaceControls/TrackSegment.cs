/*
 * Stores one gate of the track as a StartPoint–EndPoint pair. From a skier's previous and current
 * positions, it decides whether the skier crossed the gate's line on this step, using only X and
 * Z. A crossing is then classed as near an end (crash), beyond an end (missed) or between the ends
 * (passed). closePass marks near-misses.
 */
using ProtoBuf;

namespace RaceControls
{
    [ProtoContract]
    public class TrackSegment
    {
        /// <summary>
        /// Distances along the gate, in the points' units, measured from StartPoint (0) toward
        /// EndPoint (gate length).
        /// </summary>
        protected const double CrashMargin = 0.55;
        protected const double PassMargin = 0.75;
        [ProtoMember(1)]
        public int SegmentIndex;
        [ProtoMember(2)]
        public double Offset;
        [ProtoMember(3)]
        protected Geometry.Vector3D StartPoint;
        [ProtoMember(4)]
        protected Geometry.Vector3D EndPoint;

        public TrackSegment()
        {
        }

        public TrackSegment(int segmentIndex, Geometry.Vector3D startPoint, Geometry.Vector3D endPoint)
        {
            this.SegmentIndex = segmentIndex;
            this.StartPoint = startPoint;
            this.EndPoint = endPoint;
        }

        public Geometry.Vector3D GetStart()
        {
            return this.StartPoint;
        }

        public Geometry.Vector3D GetEnd()
        {
            return this.EndPoint;
        }

        public bool TestCrossing(Skiing.SkierPhysics skier, bool checkCrash, out FlagPassed result, out bool closePass)
        {
            closePass = false;
            Geometry.Vector3D gate = this.EndPoint - this.StartPoint;
            // Perpendicular to the gate in the XZ plane. With offset normal·StartPoint, the
            // SideTest describes the infinite line through the gate.
            Geometry.Vector2d normal = new Geometry.Vector2d(gate.Z, -gate.X);
            Geometry.Vector3D current = skier.GetCurrentPosition();
            Geometry.Vector3D previous = skier.GetPreviousPosition();
            Geometry.Vector3D movement = current - previous;
            Skiing.SideTest side = new Skiing.SideTest(normal, Geometry.Vector2d.Dot(normal, new Geometry.Vector2d(this.StartPoint.X, this.StartPoint.Z)));
            // A sign change between the two positions means this step crossed that line. Otherwise
            // the result is FLAG_NOT_PASSED and the method returns false.
            if (Scheduling.MathUtil.Sign(side.SignedDistance(new Geometry.Vector2d(previous.X, previous.Z))) != Scheduling.MathUtil.Sign(side.SignedDistance(new Geometry.Vector2d(current.X, current.Z))))
            {
                double denominator = movement.X * gate.Z - gate.X * movement.Z;
                double numerator = -((previous.X - this.StartPoint.X) * movement.Z - (previous.Z - this.StartPoint.Z) * movement.X);
                // Solves previous + s·movement = StartPoint + fraction·gate with 2D cross
                // products, so fraction is 0 at StartPoint and 1 at EndPoint. distanceAlong scales
                // it by the full 3D gate length.
                double fraction = numerator / denominator;
                double gateLength = gate.Magnitude();
                double distanceAlong = gateLength * fraction;
                if (checkCrash)
                {
                    // Example with gate length 4: crossing within 0.55 of 0 is a left crash, and
                    // within 0.55 of 4 a right crash. This is only checked when checkCrash is set.
                    // LEFT results belong to the StartPoint end and RIGHT results to the EndPoint
                    // end.
                    if (distanceAlong > -CrashMargin && distanceAlong < CrashMargin)
                    {
                        result = FlagPassed.FLAG_CRASHED_LEFT;
                        closePass = true;
                        return true;
                    }
                    if (distanceAlong > gateLength - CrashMargin && distanceAlong < gateLength + CrashMargin)
                    {
                        result = FlagPassed.FLAG_CRASHED_RIGHT;
                        closePass = true;
                        return true;
                    }
                }
                // Misses and passes within 0.75 of an end also set closePass. At length 4, a pass
                // at 3.3 or a right miss at 4.7 counts as close.
                if (fraction < 0.0)
                {
                    result = FlagPassed.FLAG_MISSED_LEFT;
                    if (distanceAlong > -PassMargin)
                    {
                        closePass = true;
                    }
                }
                else if (fraction <= 1.0)
                {
                    result = FlagPassed.FLAG_PASSED;
                    if (distanceAlong < PassMargin || distanceAlong > gateLength - PassMargin)
                    {
                        closePass = true;
                    }
                }
                else
                {
                    result = FlagPassed.FLAG_MISSED_RIGHT;
                    if (distanceAlong < gateLength + PassMargin)
                    {
                        closePass = true;
                    }
                }
                return true;
            }
            result = FlagPassed.FLAG_NOT_PASSED;
            return false;
        }

        /// <summary>
        /// Outcomes of TestCrossing.
        /// </summary>
        [ObfuscatorSkipType]
        public enum FlagPassed
        {
            FLAG_NOT_PASSED,
            FLAG_MISSED_LEFT,
            FLAG_CRASHED_LEFT,
            FLAG_PASSED,
            FLAG_CRASHED_RIGHT,
            FLAG_MISSED_RIGHT
        }
    }
}
