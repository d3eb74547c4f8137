// Stand-in for the Unity engine: coroutines and the yield instructions they wait on.
// The frame loop resumes each coroutine once a frame, after Update, as Unity does.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>True while the coroutine that yielded this must keep waiting.</summary>
        internal virtual bool KeepWaiting { get { return false; } }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        private readonly float m_Until;

        public WaitForSeconds(float seconds)
        {
            m_Until = Time.time + seconds;
        }

        internal override bool KeepWaiting { get { return Time.time < m_Until; } }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly IEnumerator m_Routine;
        private object m_Waiting;
        internal bool m_Done;

        internal Coroutine(IEnumerator routine)
        {
            m_Routine = routine;
        }

        internal override bool KeepWaiting { get { return !m_Done; } }

        /// <summary>Runs the routine up to its next yield unless what it waits on still holds it.</summary>
        internal void MoveNext()
        {
            if (m_Done) return;
            YieldInstruction instruction = m_Waiting as YieldInstruction;
            if (instruction != null && instruction.KeepWaiting) return;
            if (!m_Routine.MoveNext())
            {
                m_Done = true;
                return;
            }
            m_Waiting = m_Routine.Current;
        }
    }
}
