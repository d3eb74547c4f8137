/*
 * Keeps a list of five steering schemes and picks the active one from the current profile's
 * "CurrentScheme" and "CameraTilt" entries. Each frame it turns that scheme's throttle, brake and
 * steer readings into integer control values. The constructor builds the list before loading the
 * selection, because LoadSelection walks controlList. SaveControls copies the camera tilt and
 * scheme name from the mobile options state into the profile, reloads the selection when anything
 * changed, and always saves the profile.
 */
using System;
using System.Collections.Generic;
using Magic.Game.Common.User;

namespace AvatarCustomization
{
    public class ControlSchemeOptions : Skiing.ControlInputBase
    {
        private bool cameraTiltEnabled;

        public ControlSchemeOptions()
        {
            // Index 0 ("TiltAuto") stays active when the profile names no scheme or a name that
            // matches none.
            this.controlCount = 0;
            // Must run before LoadSelection, which iterates controlList and stores an index into
            // it.
            this.BuildSchemes();
            this.LoadSelection();
        }


        [System.Runtime.CompilerServices.SpecialName]
        public RaceControls.SteeringControl ResetSent()
        {
            // Returns the active scheme, the list entry at controlCount; readControlValues reads
            // every value through it.
            return this.controlList[this.controlCount];
        }


        [System.Runtime.CompilerServices.SpecialName]
        public int GetSchemeIndex()
        {
            return this.controlCount;
        }


        [System.Runtime.CompilerServices.SpecialName]
        public List<RaceControls.SteeringControl> GetSchemes()
        {
            return this.controlList;
        }


        [System.Runtime.CompilerServices.SpecialName]
        public bool IsCameraTiltEnabled()
        {
            return this.cameraTiltEnabled;
        }

        public void BuildSchemes()
        {
            ControlSchemeOptions options;
            List<RaceControls.SteeringControl> schemes;

            options = this;
            schemes = new List<RaceControls.SteeringControl>();
            // List order fixes the indices held in controlCount: 0 TiltAuto, 1 TiltMan, 2 Digital,
            // 3 PadAuto, 4 PadMan.
            schemes.Add(new RaceControls.TiltSteeringControl("TiltAuto", true));
            schemes.Add(new RaceControls.TiltSteeringControl("TiltMan", false));
            schemes.Add(new RaceControls.DigitalSteeringControl("Digital"));
            schemes.Add(new RaceControls.PadSteeringControl("PadAuto", true));
            schemes.Add(new RaceControls.PadSteeringControl("PadMan", false));
            options.controlList = schemes;
        }

        public void LoadSelection()
        {
            XmlDictionary<string> Controls;
            string strA;
            int i;
            RaceControls.SteeringControl control;

            Controls = State.EnsureRoot<ProfileManager>().CurrentProfile.Controls;
            strA = string.Empty;
            // Tilt defaults to off when the key is absent; bool.Parse throws on any stored text
            // other than true or false, in any letter case.
            this.cameraTiltEnabled = false;
            if (Controls.TryGetValue("CameraTilt", out strA))
            {
                this.cameraTiltEnabled = bool.Parse(strA);
            }
            // When the key is absent, strA becomes null, no name matches, and controlCount keeps
            // its previous value.
            Controls.TryGetValue("CurrentScheme", out strA);
            for (i = 0; i < this.controlList.Count; i++)
            {
                control = this.controlList[i];
                // Every scheme is reset, not only the chosen one; if two names matched, the later
                // index would win.
                control.Reset();
                if (control.ControlName == strA)
                {
                    this.controlCount = i;
                }
            }
        }

        protected override void ReadControls()
        {
            readControlValues();
        }

        public bool SaveControls()
        {
            StateGameMobileOptions StateGameMobileOptions_;
            XmlDictionary<string> Controls;
            bool flag;
            string strA;
            string strA2;
            StateGameMobileOptions.RaceControlUnit RaceControlUnitsVar;
            RaceControls.SteeringControl control;

            StateGameMobileOptions_ = State.EnsureRoot<StateGameMobileOptions>();
            Controls = State.EnsureRoot<ProfileManager>().CurrentProfile.Controls;
            flag = false;
            strA = string.Empty;
            // The change flag is set when the stored text is missing or differs; e.g. stored
            // "False" with CamTilt true gives "True", so flag becomes true.
            if (Controls.TryGetValue("CameraTilt", out strA))
            {
                flag |= !strA.Equals(StateGameMobileOptions_.CamTilt.ToString());
            }
            else
            {
                flag = true;
            }
            // Written whether or not it changed, so the profile always mirrors the options state.
            Controls["CameraTilt"] = StateGameMobileOptions_.CamTilt.ToString();

            strA2 = string.Empty;
            if (Controls.TryGetValue("CurrentScheme", out strA2))
            {
                flag |= !strA2.Equals(StateGameMobileOptions_.CurrentRaceControlUnit.SchemeName);
            }
            else
            {
                flag = true;
            }
            Controls["CurrentScheme"] = StateGameMobileOptions_.CurrentRaceControlUnit.SchemeName;

            // Any unit whose control reports CanSteer also marks the settings as changed.
            foreach (StateGameMobileOptions.RaceControlUnit current in StateGameMobileOptions_.RaceControlUnits)
            {
                RaceControlUnitsVar = current;
                control = RaceControlUnitsVar.Control;
                flag |= control.CanSteer();
            }

            if (flag)
            {
                // Reloading applies the just-written scheme name to controlCount and resets every
                // scheme.
                this.LoadSelection();
            }

            // Saved on every call, including when nothing changed.
            State.EnsureRoot<ProfileManager>().save();
            return flag;
        }

        protected void readControlValues()
        {
            this.ResetSent().Update();
            float num = this.ResetSent().GetThrottleAmount();
            float num2 = this.ResetSent().GetBrakeAmount();
            float num3 = this.ResetSent().GetSteerAmount();
            // Scaled by 1000 and truncated toward zero, e.g. 0.7504 gives 750 and -0.3456 gives
            // -345; slots 0, 1 and 4 are the only ones written here.
            curControlValues[0] = (int)(num * 1000f);
            curControlValues[1] = (int)(num2 * 1000f);
            curControlValues[4] = (int)(num3 * 1000f);
        }
    }
}
