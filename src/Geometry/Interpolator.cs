/*
 * Holds a start and an end pose (position and rotation) and blends between them by a fraction t,
 * linearly for positions and by Slerp for rotations. PushPose and SwapAndWrite swap which slot is
 * start and which is end, then write the new pose into the end slot, so the previous pose becomes
 * the start. SetPosition and SetRotation overwrite both slots, so every t gives the same pose, and
 * they raise the dirty flags that Reset clears. Built with isInterval false, it keeps a single
 * slot that every query returns.
 */
using Scheduling;

namespace Geometry
{
    /// <summary>
    ///     Start/End point with composition of rot/trans.
    /// </summary>
    public class Interpolator
    {
        #region Fields

        /// <summary>
        ///     The array of states.
        /// </summary>
        private readonly Vector3D[] m_positions;

        /// <summary>
        /// Rotations, indexed in step with m_positions by m_startIndex and m_endIndex.
        /// </summary>
        private readonly DoubleQuaternion[] m_rotations;

        /// <summary>
        ///     index of the starting state.
        /// </summary>
        private uint m_startIndex;

        /// <summary>
        /// Set by SetPosition; only Reset or CopyFrom lowers it, and SwapAndWrite never touches it.
        /// </summary>
        private bool m_positionDirty;

        /// <summary>
        /// Same rule as m_positionDirty, driven by SetRotation.
        /// </summary>
        private bool m_rotationDirty;

        /// <summary>
        ///     Whether or not this is an actual interval, if not then each state is the same value.
        /// </summary>
        private readonly bool m_isInterval = true;

        /// <summary>
        ///     index of the ending state.
        /// </summary>
        private uint m_endIndex = 1u;

        #endregion

        #region Constructors

        public Interpolator(bool isInterval)
        {
            m_isInterval = isInterval;
            // Two slots for an interval, one otherwise; with one slot both indices end up pointing
            // at slot 0.
            var size = !m_isInterval ? 1 : 2;
            m_positions = new Vector3D[size];
            m_rotations = new DoubleQuaternion[size];
            for (var i = 0; i < size; i++)
            {
                m_positions[i] = Vector3D.Zero;
                m_rotations[i] = default(DoubleQuaternion);
            }
            if (!m_isInterval) m_endIndex = 0;
        }

        #endregion

        #region Properties

        public bool PositionDirty
        {
            get { return m_positionDirty; }
            private set { m_positionDirty = value; }
        }

        public bool RotationDirty
        {
            get { return m_rotationDirty; }
            private set { m_rotationDirty = value; }
        }

        #endregion

        #region Methods

        public void CopyFrom(Interpolator other)
        {
            // The two kinds have different slot counts, so on a mismatch this instance is left
            // unchanged.
            if (m_isInterval != other.m_isInterval) return;
            for (var i = 0; i < m_positions.Length; i++) m_positions[i] = other.m_positions[i];
            for (var i = 0; i < m_rotations.Length; i++) m_rotations[i] = other.m_rotations[i];
            m_startIndex = other.m_startIndex;
            m_endIndex = other.m_endIndex;
            PositionDirty = other.PositionDirty;
            RotationDirty = other.RotationDirty;
        }

        public void Reset()
        {
            PositionDirty = false;
            RotationDirty = false;
        }

        public Vector3D CurrentPosition()
        {
            return m_positions[m_endIndex];
        }

        public Vector3D SamplePosition(double t)
        {
            if (!m_isInterval) return m_positions[m_endIndex];
            // t is clamped to [0, 1]; with t = 0.25 the result is 0.75 of the start plus 0.25 of
            // the end.
            t = MathUtil.Max(t, 0);
            t = MathUtil.Min(t, 1);
            return m_positions[m_startIndex]*(1 - t) + m_positions[m_endIndex]*t;
        }

        public DoubleQuaternion CurrentRotation()
        {
            return m_rotations[m_endIndex];
        }

        public DoubleQuaternion SampleRotation(double t)
        {
            if (!m_isInterval) return m_rotations[m_endIndex];
            t = MathUtil.Max(t, 0);
            t = MathUtil.Min(t, 1);
            return DoubleQuaternion.Slerp(m_rotations[m_startIndex], m_rotations[m_endIndex], t);
        }

        public void GetCurrent(out Vector3D position, out DoubleQuaternion rotation)
        {
            position = CurrentPosition();
            rotation = CurrentRotation();
        }

        public void Sample(out Vector3D position, out DoubleQuaternion rotation, double t)
        {
            position = SamplePosition(t);
            rotation = SampleRotation(t);
        }

        public void PushPose(Vector3D position, DoubleQuaternion rotation)
        {
            SwapAndWrite(ref position, ref rotation);
        }

        public void SwapAndWrite(ref Vector3D position, ref DoubleQuaternion rotation)
        {
            // Toggling the indices makes the old end the new start: from start 0, end 1, a push
            // writes slot 0 and slot 1 keeps the prior pose as the start. The first push from the
            // initial state therefore also lands in slot 0.
            if (m_isInterval)
                if (m_startIndex == 0)
                {
                    m_endIndex = 0;
                    m_startIndex = 1;
                }
                else
                {
                    m_endIndex = 1;
                    m_startIndex = 0;
                }

            m_positions[m_endIndex].Set(ref position);
            m_rotations[m_endIndex].CopyFrom(ref rotation);
        }

        public void SetPosition(Vector3D position)
        {
            m_positions[m_endIndex] = position;
            // Writing both slots removes any blend, so SamplePosition returns this value for every
            // t.
            if (m_isInterval) m_positions[m_startIndex] = position;
            PositionDirty = true;
        }

        public void SetRotation(DoubleQuaternion rotation)
        {
            m_rotations[m_endIndex] = rotation;
            if (m_isInterval) m_rotations[m_startIndex] = rotation;
            RotationDirty = true;
        }

        public void SetPose(Vector3D position, DoubleQuaternion rotation)
        {
            SetPosition(position);
            SetRotation(rotation);
        }

        #endregion
    }
}
