/*
 * Resolves the offline profile that belongs to the active online profile, pairing the two by
 * nickname. Lookup first tries an existing entry with that nickname, then renames an entry flagged
 * as default, and finally clones the configured default profile and appends the clone to the list.
 * Developer switches are read as substrings of the config's settings string.
 */
using System.Collections.Generic;
using Magic.Game.Common.Profile;

public class OfflineProfileManager : GameConfigManager<XmlOfflineProfiles>
{
    public XmlOfflineProfile CurrentProfile
    {
        get
        {
            // A null list is replaced before searching, so that Find and FindOrCreateProfile can
            // index it.
            if (this.Config.ProfilList == null)
                this.Config.ProfilList = new List<XmlOfflineProfile>();
            // The nickname comes from the online ProfileManager, which keeps the two managers
            // paired by nickname.
            string nickname = State.EnsureRoot<ProfileManager>().CurrentProfile.Player.Nickname;
            XmlOfflineProfile xmlOfflineProfile = this.Config.ProfilList.Find(profile => profile.Nickname.Equals(nickname));
            if (xmlOfflineProfile == null)
                xmlOfflineProfile = this.FindOrCreateProfile(nickname);
            return xmlOfflineProfile;
        }
    }

    public XmlOfflineProfile DefaultProfile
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

    public bool isMultiGhost
    {
        get
        {
            XmlOfflineProfiles config = this.Config;
            // This is a plain substring test, so a settings string such as
            // "Ghosts=2;MultiGhost=true" yields true, while a null config or a null string yields
            // false.
            return (config != null ? config.DeveloperSettings : null) != null && this.Config.DeveloperSettings.Contains("MultiGhost=true");
        }
    }

    public bool isShowControls
    {
        get
        {
            XmlOfflineProfiles config = this.Config;
            return (config != null ? config.DeveloperSettings : null) != null && this.Config.DeveloperSettings.Contains("ShowControls=true");
        }
    }

    public XmlOfflineProfile FindOrCreateProfile(string nickname)
    {
        XmlOfflineProfile xmlOfflineProfile = null;
        for (int index = 0; index < this.Config.ProfilList.Count; ++index)
        {
            if (this.Config.ProfilList[index].Nickname == nickname)
            {
                xmlOfflineProfile = this.Config.ProfilList[index];
                break;
            }
        }
        if (xmlOfflineProfile == null)
        {
            // A default-flagged entry is already in the list, so it is renamed in place and not
            // added again.
            xmlOfflineProfile = this.ClaimDefaultProfile(nickname);
            if (xmlOfflineProfile == null)
            {
                xmlOfflineProfile = this.PrintTree(nickname);
                // Only a fresh clone is appended to the list; a null result, which occurs when
                // there is no DefaultProfile, is returned without changing the list.
                if (xmlOfflineProfile != null)
                    this.Config.ProfilList.Add(xmlOfflineProfile);
            }
        }
        return xmlOfflineProfile;
    }

    public virtual XmlOfflineProfile PrintTree(string nickname)
    {
        XmlOfflineProfile defaultProfile = this.DefaultProfile;
        if (defaultProfile == null)
        {
            global::Core.Globals.NoOp();
            return null;
        }
        XmlOfflineProfile xmlOfflineProfile = global::Core.Globals.CloneProtobuf<XmlOfflineProfile>(defaultProfile);
        xmlOfflineProfile.Nickname = nickname;
        return xmlOfflineProfile;
    }

    /// <summary>
    /// Renames whichever profile CurrentProfile resolves to, which may be an entry that the getter
    /// has just claimed or created.
    /// </summary>
    public XmlOfflineProfile LoadDlcBundle2(string nickname) => this.SetNickname(this.CurrentProfile, nickname);

    private XmlOfflineProfile SetNickname(XmlOfflineProfile profile, string nickname)
    {
        profile.Nickname = nickname;
        return profile;
    }

    /// <summary>
    /// Returns the first entry whose IsDefaultProfile is set, after renaming it to nickname, or
    /// null when no entry is flagged.
    /// </summary>
    private XmlOfflineProfile ClaimDefaultProfile(string nickname)
    {
        for (int index = 0; index < this.Config.ProfilList.Count; ++index)
        {
            if (this.Config.ProfilList[index].IsDefaultProfile)
                return this.SetNickname(this.Config.ProfilList[index], nickname);
        }
        return null;
    }
}
