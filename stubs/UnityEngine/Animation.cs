// Stand-in for the Unity engine: Animation. No clip is played back: each named state is an empty
// AnimationState that keeps the values the game sets, and Play/Stop only mark a state as playing.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animation : Behaviour
    {
        private readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                if (!m_States.TryGetValue(name, out state))
                {
                    state = new AnimationState();
                    m_States[name] = state;
                }
                return state;
            }
        }

        public bool isPlaying
        {
            get { return m_States.Values.Any(s => s.m_Playing); }
        }

        public bool Play()
        {
            return true;
        }

        public bool Play(string animation)
        {
            this[animation].m_Playing = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_States.Values) state.m_Playing = false;
        }

        public void Stop(string name)
        {
            this[name].m_Playing = false;
        }

        public bool IsPlaying(string name)
        {
            return this[name].m_Playing;
        }
    }
}
