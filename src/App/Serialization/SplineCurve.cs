/*
 * Resamples a spline from its controller into points a fixed straight-line distance apart. It
 * stores them with their spline parameters in compact protobuf form and answers length, parameter
 * and position queries from those samples alone. The constructor runs Initialize, which walks the
 * interpolator once and fixes samples, endPoint and curveLength. Apart from GetController, later
 * queries read only the serialized fields. Length maps to samples as index times sampleSpacing,
 * with the stretch from the last sample to endPoint making up the rest. Closed curves wrap lengths
 * around curveLength and parameters around 1.
 */
namespace App.Serialization
{
    using Core;
    using Geometry;
    using ProtoBuf;
    using Scheduling;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Protobuf tags 1 to 6 cover the closed flag, length, samples, both end points and spacing.
    /// </summary>
    [ProtoContract]
    public class SplineCurve
    {
        /// <summary>
        /// Chord length of the sampled curve: (samples - 1) * sampleSpacing plus the straight
        /// distance from the last sample to endPoint.
        /// </summary>
        [ProtoMember(2)]
        private double curveLength;

        /// <summary>
        /// Sample i lies at length i * sampleSpacing from the start, and Parameter grows with i
        /// from 0, which the binary search in ParamToLength relies on.
        /// </summary>
        [ProtoMember(3)]
        private CurveSample[] samples;

        /// <summary>
        /// Spline position at parameter 0.
        /// </summary>
        [ProtoMember(4)]
        private PackedPoint startPoint;

        /// <summary>
        /// Spline position at parameter 1; it is not in samples and stands in for index
        /// samples.Length in the nearest-point searches.
        /// </summary>
        [ProtoMember(5)]
        private PackedPoint endPoint;
        /// <summary>
        /// Not part of the protobuf contract, so an instance filled in through the parameterless
        /// constructor has no controller.
        /// </summary>
        private DSplineController controller;

        [ProtoMember(6)]
        private double sampleSpacing;
        private bool isClosed;

        public SplineCurve()
        {
        }

        /// <summary>
        /// Sampling happens here. The parameterless constructor leaves every field at its default
        /// until protobuf fills it.
        /// </summary>
        public SplineCurve(DSplineController controller, double spacing, bool closed, bool unused = false)
        {
            this.IsClosed = closed;
            this.Initialize(controller, spacing);
        }

        [ProtoMember(1)]
        public bool IsClosed
        {
            get
            {
                return this.isClosed;
            }
            protected set
            {
                this.isClosed = value;
            }
        }

        public void LogCurveInfo()
        {
            Globals.TraceCategoryMessage(LogCat.PHYSICS, "curve got " + this.samples.Length + " points", null);
            Globals.TraceCategoryMessage(LogCat.PHYSICS, "curve length = " + this.curveLength, null);
        }

        public DSplineController GetController()
        {
            return this.controller;
        }

        /// <summary>
        /// Valid indices run from 0 to GetSampleCount() - 1; endPoint is not reachable through this
        /// accessor.
        /// </summary>
        public CurveSample GetSample(int index)
        {
            return this.samples[index];
        }

        public int GetSampleCount()
        {
            return this.samples.Length;
        }

        /// <summary>
        /// Maps the position to a length, reads the interpolated point at that length back, and
        /// measures the gap. With flat, the Y difference is dropped, so only horizontal distance
        /// counts.
        /// </summary>
        public double DistanceToCurve(Vector3D position, bool flat = false)
        {
            double length = this.GetLengthFromPosition(position, flat);
            Vector3D offset = this.GetPosition(length);
            offset -= position;
            if (flat)
            {
                offset.Y = 0.0;
            }
            return MathUtil.Sqrt(((offset.X * offset.X) + (offset.Y * offset.Y)) + (offset.Z * offset.Z));
        }

        public double GetLength()
        {
            return this.curveLength;
        }

        /// <summary>
        /// Returns the distance along the curve of the point closest to position, in two passes. A
        /// coarse scan checks every 100th sample plus endPoint, then a fine scan covers the 99
        /// samples on either side of the coarse winner. The result is refined by projecting onto
        /// the neighbouring chords.
        /// </summary>
        public double GetLengthFromPosition(Vector3D position, bool flat = false)
        {
            int step = 100;
            int nearestIndex = -1;
            double nearestDistance = double.MaxValue;
            int count = this.samples.Length;
            int i = 0;
            PackedPoint point;
            double endDistance;
            while (i < count)
            {
                point = this.samples[i].Point;
                double distance = this.SquaredDistance(point.ToVector(), position, flat);
                // The first sample beats double.MaxValue unless its squared distance is NaN or
                // infinite, so reaching this branch at i == 0 means a non-finite distance; it
                // asserts and returns 0.
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = i;
                }
                else if (i == 0)
                {
                    Globals.AssertFail("GetLengthFromPosition i==0");
                    return 0.0;
                }
                i += step;
            }
            if (nearestIndex < 0)
            {
                Globals.AssertFail("GetLengthFromPosition nearestIdx<0");
                return 0.0;
            }
            // endPoint counts as index count, so a position beyond the last sample can snap to the
            // tip.
            endDistance = this.SquaredDistance(this.endPoint.ToVector(), position, flat);
            if (endDistance < nearestDistance)
            {
                nearestDistance = endDistance;
                nearestIndex = count;
            }
            // Example: a coarse winner of 300 searches indices 201 through 399, clipped to 0 and
            // count.
            int index = (nearestIndex - step) + 1;
            if (index < 0)
            {
                index = 0;
            }
            int end = nearestIndex + step;
            if (end > count)
            {
                end = count;
            }
            while (index < end)
            {
                if (index == count)
                {
                    double lastDistance = this.SquaredDistance(this.endPoint.ToVector(), position, flat);
                    if (lastDistance < nearestDistance)
                    {
                        nearestIndex = count;
                    }
                }
                else
                {
                    Vector3D samplePoint = this.samples[index].Point.ToVector();
                    double sampleDistance = this.SquaredDistance(samplePoint, position, flat);
                    if (sampleDistance < nearestDistance)
                    {
                        nearestDistance = sampleDistance;
                        nearestIndex = index;
                    }
                }
                index++;
            }
            // Sample i sits at length i * sampleSpacing, so index 7 with spacing 0.5 gives 3.5.
            double baseLength = nearestIndex * this.sampleSpacing;
            Vector3D nearestPoint = (nearestIndex != count) ? this.samples[nearestIndex].Point.ToVector() : this.endPoint.ToVector();
            Vector3D previousDirection = Vector3D.Zero;
            if (nearestIndex == 0)
            {
                previousDirection = this.startPoint.ToVector();
            }
            else
            {
                previousDirection = this.samples[nearestIndex - 1].Point.ToVector() - nearestPoint;
            }
            Vector3D nextDirection = Vector3D.Zero;
            // At endPoint there is no next chord, so the reversed previous chord is used and the
            // base length becomes curveLength.
            if (nearestIndex == count)
            {
                nextDirection = previousDirection * -1.0;
                baseLength = this.curveLength;
            }
            else if (nearestIndex == (count - 1))
            {
                nextDirection = this.endPoint.ToVector() - nearestPoint;
            }
            else
            {
                nextDirection = this.samples[nearestIndex + 1].Point.ToVector() - nearestPoint;
            }
            // At index 0 the backward direction is taken as the reverse of the forward chord.
            if (nearestIndex == 0)
            {
                previousDirection = nextDirection * -1.0;
            }
            Vector3D offset = position - nearestPoint;
            double backProjection = 0.0;
            double forwardProjection = 0.0;
            // flat projects in the XZ plane only, matching SquaredDistance.
            if (flat)
            {
                backProjection = ((previousDirection.X * offset.X) + (previousDirection.Z * offset.Z)) / MathUtil.Sqrt((previousDirection.X * previousDirection.X) + (previousDirection.Z * previousDirection.Z));
                forwardProjection = ((nextDirection.X * offset.X) + (nextDirection.Z * offset.Z)) / MathUtil.Sqrt((nextDirection.X * nextDirection.X) + (nextDirection.Z * nextDirection.Z));
            }
            else
            {
                backProjection = Vector3D.Dot(previousDirection, offset) / previousDirection.Magnitude();
                forwardProjection = Vector3D.Dot(nextDirection, offset) / nextDirection.Magnitude();
            }
            double result = 0.0;
            // A positive projection onto the chord toward the previous point means position lies
            // behind the nearest sample. Example: spacing 1, nearest index 5, back projection -0.2
            // and forward projection 0.3 give 5.3; a back projection of 0.4 gives 4.6.
            if (backProjection > 0.0)
            {
                result = baseLength - backProjection;
            }
            else
            {
                result = baseLength + forwardProjection;
            }
            // Closed curves fold the result into [0, curveLength). Open curves can return values
            // below 0 or above curveLength, which GetParamFromPosition extrapolates.
            if (this.isClosed)
            {
                if (result < 0.0)
                {
                    result += this.curveLength;
                }
                if (result >= this.curveLength)
                {
                    result -= this.curveLength;
                }
            }
            return result;
        }

        /// <summary>
        /// Converts a spline parameter to a length by binary-searching the sample parameters and
        /// interpolating linearly between the lengths of the bracketing samples. Fewer than two
        /// samples gives 0.
        /// </summary>
        public double ParamToLength(double param)
        {
            if (this.samples.Length < 2)
            {
                return 0.0;
            }
            int wraps = 0;
            bool negative = false;
            if (!this.isClosed)
            {
                if (param <= 0.0)
                {
                    return 0.0;
                }
                if (param >= 1.0)
                {
                    return this.curveLength;
                }
            }
            else
            {
                // The cast truncates toward zero, so -1.25 gives wraps -1 and param -0.25. The
                // next step turns these into wraps 1 and param 0.75.
                wraps = (int)param;
                param -= (double)wraps;
                if (param < 0.0)
                {
                    negative = true;
                    wraps = -wraps;
                    param += 1.0;
                }
            }
            // Narrows low and high until they are adjacent; samples[low].Parameter stays below
            // param unless low is still 0.
            int low = 0;
            int high = this.samples.Length - 1;
            while ((high - low) > 1)
            {
                int mid = (low + high) / 2;
                double midParam = this.samples[mid].Parameter;
                if (midParam < param)
                {
                    low = mid;
                }
                else
                {
                    high = mid;
                }
            }
            int segment = low;
            // Moves to high when param lies beyond it, so segment is the last sample whose
            // parameter is below param.
            if (this.samples[high].Parameter < param)
            {
                segment = high;
            }
            // Past the last sample the parameter runs on to 1.0 at curveLength, so this
            // interpolates between the last sample's length and curveLength.
            if (segment == (this.samples.Length - 1))
            {
                double tailFraction = (param - this.samples[segment].Parameter) / (1.0 - this.samples[segment].Parameter);
                return (((1.0 - tailFraction) * segment) * this.sampleSpacing) + (tailFraction * this.curveLength);
            }
            // Example: segment 3 with parameters 0.30 and 0.40 and param 0.35 gives fraction 0.5
            // and length 3.5 * sampleSpacing.
            double fraction = (param - this.samples[segment].Parameter) / (this.samples[segment + 1].Parameter - this.samples[segment].Parameter);
            double length = (((1.0 - fraction) * segment) + (fraction * (segment + 1))) * this.sampleSpacing;
            if (negative)
            {
                length = this.curveLength - length;
            }
            double result = (wraps * this.curveLength) + length;
            if (result > this.curveLength)
            {
                Globals.AssertWithMessage(this.isClosed, "result > mCurveLength on open spline");
            }
            return result;
        }

        /// <summary>
        /// Uses the same chord projection as GetLengthFromPosition, but scans every sample between
        /// lengths start and end instead of searching coarse to fine. Example: spacing 2, start 10
        /// and end 20 visit indices 5 to 10. When end is below start, range gains curveLength, so
        /// the scan crosses the seam of a closed curve.
        /// </summary>
        public double FindLengthInRange(Vector3D position, double start, double end, bool flat = false)
        {
            double range = end - start;
            if (range < 0.0)
            {
                range += this.curveLength;
            }
            int count = this.samples.Length;
            int nearestIndex = -1;
            double nearestDistance = double.MaxValue;
            for (int i = 0; i <= (int)(range / this.sampleSpacing); i++)
            {
                int index = ((int)(start / this.sampleSpacing)) + i;
                double distance;
                // Index count stands for endPoint; larger indices wrap to the front by modulo.
                if (index == count)
                {
                    index = count;
                    distance = this.SquaredDistance(this.endPoint.ToVector(), position, flat);
                }
                else
                {
                    index %= count;
                    Vector3D samplePoint = this.samples[index].Point.ToVector();
                    distance = this.SquaredDistance(samplePoint, position, flat);
                }
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearestIndex = index;
                }
            }
            double baseLength = nearestIndex * this.sampleSpacing;
            Vector3D nearestPoint = (nearestIndex != count) ? this.samples[nearestIndex].Point.ToVector() : this.endPoint.ToVector();
            Vector3D previousDirection = Vector3D.Zero;
            if (nearestIndex == 0)
            {
                previousDirection = this.startPoint.ToVector();
            }
            else
            {
                previousDirection = this.samples[nearestIndex - 1].Point.ToVector() - nearestPoint;
            }
            Vector3D nextDirection = Vector3D.Zero;
            if (nearestIndex == count)
            {
                nextDirection = previousDirection * -1.0;
                baseLength = this.curveLength;
            }
            else if (nearestIndex == (count - 1))
            {
                nextDirection = this.endPoint.ToVector() - nearestPoint;
            }
            else
            {
                nextDirection = this.samples[nearestIndex + 1].Point.ToVector() - nearestPoint;
            }
            if (nearestIndex == 0)
            {
                previousDirection = nextDirection * -1.0;
            }
            Vector3D offset = position - nearestPoint;
            double backProjection = 0.0;
            double forwardProjection = 0.0;
            if (flat)
            {
                backProjection = ((previousDirection.X * offset.X) + (previousDirection.Z * offset.Z)) / MathUtil.Sqrt((previousDirection.X * previousDirection.X) + (previousDirection.Z * previousDirection.Z));
                forwardProjection = ((nextDirection.X * offset.X) + (nextDirection.Z * offset.Z)) / MathUtil.Sqrt((nextDirection.X * nextDirection.X) + (nextDirection.Z * nextDirection.Z));
            }
            else
            {
                backProjection = Vector3D.Dot(previousDirection, offset) / previousDirection.Magnitude();
                forwardProjection = Vector3D.Dot(nextDirection, offset) / nextDirection.Magnitude();
            }
            double result = 0.0;
            if (backProjection > 0.0)
            {
                result = baseLength - backProjection;
            }
            else
            {
                result = baseLength + forwardProjection;
            }
            if (this.isClosed)
            {
                if (result < 0.0)
                {
                    result += this.curveLength;
                }
                if (result >= this.curveLength)
                {
                    result -= this.curveLength;
                }
            }
            return result;
        }

        /// <summary>
        /// Linearly interpolates between the two samples around length. Example: spacing 2 and
        /// length 5 give position 2.5, the point halfway between samples 2 and 3. Negative lengths
        /// return the first sample, and on open curves lengths from curveLength up return endPoint.
        /// </summary>
        public Vector3D GetPosition(double length)
        {
            if (length < 0.0)
            {
                return this.samples[0].Point.ToVector();
            }
            if (length >= this.curveLength)
            {
                if (!this.isClosed)
                {
                    return this.endPoint.ToVector();
                }
                // Subtracts whole lengths. A value exactly equal to curveLength stays and resolves
                // to endPoint through the last segment.
                while (length > this.curveLength)
                {
                    length -= this.curveLength;
                }
            }
            double position = length / this.sampleSpacing;
            int index = (int)position;
            double fraction = position - index;
            // The last sample has endPoint as its successor.
            if (index == (this.samples.Length - 1))
            {
                return ((1.0 - fraction) * this.samples[index].Point.ToVector()) + (fraction * this.endPoint.ToVector());
            }
            return ((1.0 - fraction) * this.samples[index].Point.ToVector()) + (fraction * this.samples[index + 1].Point.ToVector());
        }

        public Vector3D GetPositionFromParam(double param)
        {
            return this.GetPosition(this.ParamToLength(param));
        }

        /// <summary>
        /// Returns the unit tangent at a spline parameter, or false with a zero vector when there
        /// are fewer than two samples. It blends the central difference around sample index
        /// (index+1 minus index-1) with the one around index+1 (index+2 minus index). The blend
        /// weight is where param falls between the two sample parameters.
        /// </summary>
        public bool TryGetFrame(out Vector3D tangent, double param)
        {
            if (this.samples.Length < 2)
            {
                tangent = Vector3D.Zero;
                return false;
            }
            if (this.isClosed)
            {
                param -= (int)param;
            }
            else
            {
                param = MathUtil.Clamp(param, 0.0, 1.0);
            }
            // The starting sample is estimated as if sample parameters were evenly spread, so 11
            // samples and param 0.37 give index 3. The fraction is then taken from the actual
            // parameters, and Lerp clamps it to [0, 1].
            int index = (int)((this.samples.Length - 1) * param);
            int nextIndex = index + 1;
            // Past the last sample, nextIndex wraps to the front.
            if (nextIndex > (this.samples.Length - 1))
            {
                nextIndex -= this.samples.Length;
            }
            double fraction = (param - this.samples[index].Parameter) / (this.samples[nextIndex].Parameter - this.samples[index].Parameter);
            int before = index - 1;
            int after = index + 1;
            int current = index;
            int afterNext = index + 2;
            // Closed curves wrap neighbour indices around the array; open curves clamp them to its
            // ends.
            if (this.isClosed)
            {
                if (before < 0)
                {
                    before += this.samples.Length;
                }
                if (after > (this.samples.Length - 1))
                {
                    after -= this.samples.Length;
                }
                if (afterNext > (this.samples.Length - 1))
                {
                    afterNext -= this.samples.Length;
                }
            }
            else
            {
                before = MathUtil.Max(before, 0);
                after = MathUtil.Min(after, this.samples.Length - 1);
                afterNext = MathUtil.Min(afterNext, this.samples.Length - 1);
            }
            Vector3D startTangent = this.samples[after].Point.ToVector() - this.samples[before].Point.ToVector();
            Vector3D endTangent = this.samples[afterNext].Point.ToVector() - this.samples[current].Point.ToVector();
            tangent = Vector3D.Lerp(startTangent, endTangent, fraction);
            // Normalize leaves a zero vector when the blended difference is nearly zero.
            tangent.Normalize();
            return true;
        }

        /// <summary>
        /// Locates the sample index for length by division and interpolates the two sample
        /// parameters. Open curves extrapolate outside [0, curveLength] at one parameter unit per
        /// length unit, so -2 returns -2 and curveLength + 0.5 returns 1.5.
        /// </summary>
        public double GetParamFromLength(double length)
        {
            if (this.samples.Length < 2)
            {
                return 0.0;
            }
            bool negative = false;
            int wraps = 0;
            if (!this.isClosed)
            {
                if (length < 0.0)
                {
                    return length;
                }
                if (length > this.curveLength)
                {
                    return ((1.0 + length) - this.curveLength);
                }
            }
            else
            {
                // A negative length on a closed curve is mirrored. With curveLength 10, -3 becomes
                // 3 and then 7, and the result below is the parameter at 7 minus 1.
                if (length < 0.0)
                {
                    negative = true;
                    length = -length;
                }
                while (length > this.curveLength)
                {
                    wraps++;
                    length -= this.curveLength;
                }
                if (negative)
                {
                    length = this.curveLength - length;
                }
            }
            double position = length / this.sampleSpacing;
            int index = (int)position;
            // A length past every sample index maps to parameter 1.0.
            if (index >= this.samples.Length)
            {
                return 1.0;
            }
            double fraction = position - index;
            // In the tail segment the parameter interpolates toward 1.0 at endPoint.
            if (index >= (this.samples.Length - 1))
            {
                return ((this.samples[index].Parameter * (1.0 - fraction)) + fraction);
            }
            double param = (this.samples[index].Parameter * (1.0 - fraction)) + (this.samples[index + 1].Parameter * fraction);
            if (negative)
            {
                param = -(((wraps + 1.0) - param));
            }
            return param;
        }

        /// <summary>
        /// Extrapolates lengths outside [0, curveLength] the way GetParamFromLength does for open
        /// curves. Closed-curve lengths are already folded, so they go straight to
        /// GetParamFromLength.
        /// </summary>
        public double GetParamFromPosition(Vector3D position, bool flat = false)
        {
            double length = this.GetLengthFromPosition(position, flat);
            if (length < 0.0)
            {
                return length;
            }
            if (length > this.curveLength)
            {
                return ((1.0 + length) - this.curveLength);
            }
            return this.GetParamFromLength(length);
        }

        /// <summary>
        /// Reads the position only and discards the interpolator's rotation output. It is called
        /// only from Initialize, while controller is set.
        /// </summary>
        private Vector3D EvaluateSpline(double param)
        {
            Vector3D position = Vector3D.Zero;
            DoubleQuaternion rotation = new DoubleQuaternion();
            this.controller.SplineInterp.Evaluate(param, ref position, ref rotation);
            return position;
        }

        /// <summary>
        /// Squared distance avoids square roots in the nearest-sample scans; flat ignores Y.
        /// </summary>
        private double SquaredDistance(Vector3D from, Vector3D to, bool flat)
        {
            Vector3D offset = to - from;
            if (flat)
            {
                return ((offset.X * offset.X) + (offset.Z * offset.Z));
            }
            return offset.SqrMagnitude();
        }

        /// <summary>
        /// Walks the spline from parameter 0 and emits a sample each time the straight-line
        /// distance from the previous sample reaches spacing. Consecutive samples are therefore
        /// spacing apart as chords, not along the curve. Each step grows a bracket in increments of
        /// stepSize until the distance reaches spacing, then bisects it down to 1e-5 in parameter.
        /// </summary>
        private void Initialize(DSplineController controller, double spacing)
        {
            this.controller = controller;
            DSplineInterpolator splineInterp = this.controller.SplineInterp;
            this.sampleSpacing = spacing;
            this.startPoint = new PackedPoint(splineInterp.GetPositionAt(0.0));
            // If parameter is spread evenly over the interpolator's length, one step covers about
            // a quarter length unit; length 200 gives 0.00125.
            double stepSize = 0.25 / splineInterp.GetLength();
            double param = 0.0;
            double squaredSpacing = spacing * spacing;
            Vector3D lastPoint = splineInterp.GetPositionAt(0);
            CurveSample item = new CurveSample
            {
                Point = new PackedPoint(lastPoint),
                Parameter = 0.0
            };
            List<CurveSample> list = new List<CurveSample>();
            list.Add(item);
            while (param < 1.0)
            {
                double mid;
                double low = 0.0;
                double high = stepSize;
                while ((param + high) < 1.0)
                {
                    Vector3D candidate = this.EvaluateSpline(param + high);
                    if (((candidate - lastPoint).SqrMagnitude()) < squaredSpacing)
                    {
                        high += stepSize;
                        continue;
                    }
                    break;
                }
                // The bracket ran past parameter 1, so it is clamped. Sampling stops if even the
                // spline end is closer than spacing, and that remainder is left to endPoint.
                if ((param + high) > 1.0)
                {
                    high = 1.0 - param;
                    if (((this.EvaluateSpline(1.0) - lastPoint).SqrMagnitude()) < squaredSpacing)
                    {
                        break;
                    }
                }
                while (true)
                {
                    // Bisection keeps low at or inside spacing and high beyond it, and settles on
                    // their midpoint.
                    mid = (low + high) / 2.0;
                    if ((high - low) < 1E-05)
                    {
                        break;
                    }
                    double tempTime = param + mid;
                    if (tempTime > 1.0)
                    {
                        Globals.AssertFail("temptime > 1");
                    }
                    Vector3D probe = this.EvaluateSpline(tempTime);
                    double probeDistance = (probe - lastPoint).SqrMagnitude();
                    if (probeDistance > squaredSpacing)
                    {
                        high = mid;
                    }
                    else
                    {
                        low = mid;
                    }
                }
                param += mid;
                lastPoint = this.EvaluateSpline(param);
                item = new CurveSample
                {
                    Point = new PackedPoint(lastPoint),
                    Parameter = param
                };
                list.Add(item);
            }
            this.endPoint = new PackedPoint(this.EvaluateSpline(1.0));
            this.samples = list.ToArray();
            // Example: 41 samples at spacing 0.5, with endPoint 0.3 past the last sample, give
            // 20.3.
            this.curveLength = ((this.samples.Length - 1) * spacing) + (this.endPoint.ToVector() - lastPoint).Magnitude();
        }

        /// <summary>
        /// A stored point with the spline parameter it was sampled at.
        /// </summary>
        [ProtoContract]
        public struct CurveSample
        {
            [ProtoMember(1)]
            public SplineCurve.PackedPoint Point;
            [ProtoMember(2)]
            public double Parameter;
        }

        /// <summary>
        /// Stores coordinates as integers in hundredths, truncating toward zero: 1.239 becomes 123
        /// and reads back as 1.23, and -0.005 becomes 0. Scaled coordinates must fit an int, which
        /// allows about ±21.47 million.
        /// </summary>
        [ProtoContract]
        public struct PackedPoint
        {
            [ProtoMember(1)]
            public int ScaledX;
            [ProtoMember(2)]
            public int ScaledY;
            [ProtoMember(3)]
            public int ScaledZ;
            public PackedPoint(Vector3D point)
            {
                this.ScaledX = (int)(point.X * 100.0);
                this.ScaledY = (int)(point.Y * 100.0);
                this.ScaledZ = (int)(point.Z * 100.0);
            }

            public Vector3D ToVector()
            {
                Vector3D vector;
                vector.X = this.ScaledX / 100.0;
                vector.Y = this.ScaledY / 100.0;
                vector.Z = this.ScaledZ / 100.0;
                return vector;
            }
        }
    }
}
