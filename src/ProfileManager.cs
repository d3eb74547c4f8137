/*
 * Returns the active online profile, keeping the stored index within the list bounds and seeding
 * an empty list with a clone of the default profile.
 */
using System.Collections.Generic;
using Magic.Game.Common.Profile;
using UnityEngine;

public class ProfileManager : GameConfigManager<XmlProfiles>
{
    public XmlProfile CurrentProfile
    {
        get
        {
            if (this.Config.ProfilList == null)
                this.Config.ProfilList = new List<XmlProfile>();
            if (this.Config.ProfilList.Count > 0)
            {
                // The clamped index is written back to the config, so index 5 with 3 profiles
                // becomes 2, and -1 becomes 0.
                this.Config.CurrentProfile = Mathf.Clamp(this.Config.CurrentProfile, 0, this.Config.ProfilList.Count - 1);
                return this.Config.ProfilList[this.Config.CurrentProfile];
            }
            return this.CreateDefaultProfile();
        }
    }

    /// <summary>
    /// Appends the clone and selects it with index 0, which is its position only when the list was
    /// empty, as it is when CurrentProfile calls this.
    /// </summary>
    public virtual XmlProfile CreateDefaultProfile()
    {
        XmlProfile xmlProfile = global::Core.Globals.CloneProtobuf<XmlProfile>(this.DefaultProfile);
        this.Config.ProfilList.Add(xmlProfile);
        this.Config.CurrentProfile = 0;
        return xmlProfile;
    }

    public override void OnEvent(object message, ref bool handled)
    {
        base.OnEvent(message, ref handled);
    }

    public XmlProfile DefaultProfile
    {
        get
        {
            if (this.Config == null)
            {
                global::Core.Globals.NoOp();
                return null;
            }
            return this.Config.DefaultProfile;
        }
    }
}
