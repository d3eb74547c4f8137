/*
 * Samples one skier's control inputs each frame into an array indexed by the Controls enum and
 * records them into a KeyEventStream as (frame, control, value) events. Subclasses fill
 * curControlValues in ReadControls. Update sends every value once after construction or ResetSent,
 * and after that only the values that changed.
 */
using Skiing;
using App.Serialization;
using Records2;
using Appearances;
using RaceControls;

using System;
using System.Collections.Generic;



namespace Skiing
{
/*
 *  Base Class for keyboard input control of a single skier.
 */
    public abstract class ControlInputBase
    {
        [ObfuscatorSkipType]
        public enum Controls
        {
            THROTTLE,
            STEERING_ANALOG,
            JUMP,
            QUICKCP,
            STEERING_DIGITAL,
            ACTION,

            /// <summary>
            /// Not a control: its value is the count that sizes the arrays and bounds every loop.
            /// </summary>
            QUANTITY
        }
        protected int[] curControlValues = new int[(int)Controls.QUANTITY];
        protected int[] lastControlValues = new int[(int)Controls.QUANTITY];
        protected bool hasSentInitial;
        protected ModeGameRace raceMode;
        protected int controlCount;
        protected List<SteeringControl> controlList;

        public ControlInputBase()
        {
            raceMode = State.EnsureRoot<ModeGameRace>();
        }

        public void ResetSent()
        {
            hasSentInitial = false;
        }

        /**
         *  Called each frame, this updates the values for each controller
         *  feature, and sends event information to the proper events buffer.
         */
        public void Update(ref KeyEventStream keyEvents, int frame)
        {
            // A null stream returns before any read, so lastControlValues keeps the previous
            // frame's values.
            if (keyEvents == null) return;

            // An inactive live skier has all controls zeroed, so any held input is recorded as a
            // change to 0.
            if (raceMode.RaceWorld.getLiveSkier().IsInactive())
            {
                for (int i = 0; i < (int)Controls.QUANTITY; i++)
                    curControlValues[i] = 0;
            }
            else
                ReadControls();

            if (!hasSentInitial)
            {
                hasSentInitial = true;

                for (int j = 0; j < (int)Controls.QUANTITY; j++)
                    keyEvents.addEvent(frame, j, curControlValues[j]);
            }
            else
            {
                // E.g. THROTTLE going from 0 to 1 at frame 120 adds one event (120, 0, 1).
                for (int j = 0; j < (int)Controls.QUANTITY; j++)
                    if (curControlValues[j] != lastControlValues[j])
                        keyEvents.addEvent(frame, j, curControlValues[j]);
            }

            // Copied after sending, so the next frame compares against the values just recorded.
            curControlValues.CopyTo(lastControlValues, 0);
        }

        protected abstract void ReadControls();
    }
}
