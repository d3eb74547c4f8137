/*
 * Player profile screen that shows the nickname, location flag and stats, and lets the player edit
 * the nickname. OnActivate loads the GUI layout and caches the online and offline profiles, then
 * RefreshProfile fills the controls; a language change refreshes them again. On deactivation a
 * valid nickname is written to both profiles, the ad manager's profile is switched, both managers
 * save and the top bar is updated. Stats are shown as name/value label pairs taken in order from
 * CanvasStats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using UnityEngine;

using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using Core;
using Profiles;
using Singletons;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StatePlayerProfile : StateGameMenuBar
{
    #region Members

    // Serializable members
    public Canvas CanvasStats;
    public Image ImageFlag;
    public Label LabelUsername;
    public TextInput TextInputEnterNick;

    /// <summary>
    /// This field must be set, which OnActivate does, before RefreshProfile or OnDeactivate reads
    /// it.
    /// </summary>
    private XmlProfile currentProfile = null;
    private Magic.Game.Common.Profile.XmlOfflineProfile currentOfflineProfile = null;



    /// <summary>
    /// Stats labels collection 
    /// </summary>
    private List<Label> m_labels = new List<Label>();

    #endregion

    #region Overrides

    public StatePlayerProfile() : base() { }

    protected override void OnRootUpdate()
    {
        base.OnRootUpdate();
    }

    public override void OnDeactivate()
    {
        var stateProfile = this;

        // Update nickname (but only if it's all up kosher)
        if (stateProfile.checkNickname()) {
            // The same text goes to both profiles; clearing IsDefaultProfile stops RefreshProfile
            // from translating the name afterwards.
            currentProfile.Player.Nickname = this.TextInputEnterNick.GetText();
            currentOfflineProfile.Nickname = this.TextInputEnterNick.GetText();
            currentProfile.IsDefaultProfile = false;
            State.EnsureRoot<AdManagerIga>().GetProfile().SwitchProfile(currentProfile.Player.Nickname, true);

            State.EnsureRoot<ProfileManager>().save();
            State.EnsureRoot<OfflineProfileManager>().save();

            State.EnsureRoot<OfflineProfileManager>().save();

            State.EnsureRoot<StateTopBar>().UpdateUsername();
        }
        base.OnDeactivate();
    }

    public override void OnActivate()
    {
        base.OnActivate();
        // The layout must be loaded before RefreshProfile, which writes into the controls it
        // provides.
        SetRootControl((GuiLayout) GuiReader.LoadGuiSource(this, "StatePlayerProfile", null));
        RootControl.LayoutChanged = new System.Action(OnRootUpdate);
        currentProfile = State.EnsureRoot<ProfileManager>().CurrentProfile;
        currentOfflineProfile = State.EnsureRoot<OfflineProfileManager>().CurrentProfile;
        RefreshProfile();
    }

    public override void OnEvent(object eventData, ref bool handled)
    {
        base.OnEvent(eventData, ref handled);

        if (eventData is LanguageCodes.languageChange)
        {
            // Refreshing again re-runs the translations for the stat names and for a default
            // nickname.
            RefreshProfile();
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    protected virtual void OnChildAdded2(ControlNode node)
    {
    }

    protected virtual bool Deactivate(ControlNode node)
    {
        return true;
    }

    /// <summary>
    /// Refreshes the user interface
    /// </summary>
    protected virtual void RefreshProfile()
    {
        // The input box always shows the raw nickname; only the label shows the translated form,
        // and only for the default profile, with the raw nickname as the fallback.
        string userName = currentProfile.Player.Nickname;
        TextInputEnterNick.SetText(userName);
        if (currentProfile.IsDefaultProfile)
            userName = StringTable.TranslateWithDefault(userName, userName);
        LabelUsername.SetText(userName);
        ImageFlag.SetTexture(LocationFlag());
        FillStatsLabels();
    }
    #endregion
    #region Utility methods

    /// <summary>
    /// Converts time in seconds to a printablestring representation
    /// </summary>
    /// <param name="totalSeconds">Total number of seconds</param>
    /// <returns>Time string</returns>
    private string GetTimeAsString(int totalSeconds)
    {
        // Example: 3725 seconds gives 62 minutes, then 1 hour and 2 minutes, then 5 seconds, so
        // "1h 02m 05s"; hours are not padded.
        int seconds = totalSeconds;

        int minutes = seconds / 60;
        int hours = minutes / 60;
        minutes = minutes - (hours * 60);

        seconds = seconds - (hours * 3600) - (minutes * 60);

        return hours + "h " + minutes.ToString("00") + "m " + seconds.ToString("00") + "s";
    }

    /// <summary>
    /// Returns flag texture
    /// </summary>
    /// <returns></returns>
    private Texture2D LocationFlag()
    {
        //first attempt to read the flag from the edition
        int location = currentProfile.Player.Location;
        string flag = string.Empty;
        XmlAppEdition edition = State.EnsureRoot<GameArgumentsBase>().Edition;
        // With no edition, or an empty flag, the "INT" texture is used. The else belongs to the
        // inner if, so Edition.Flag is used when the edition lists no locations.
        if (edition != null)
            if (edition.Locations.Length > 0)
                flag = edition.GetLocationFlag(location);
            else
                flag = edition.Flag;

        return AssetBundleManager.LoadBundledAsset(this, "Gui/Textures/Avatar/Flag/" + (flag.Length > 0 ? flag : "INT") + ".png", true) as Texture2D;
    }

    /// <summary>
    /// Tries to add new stat name and value to the list of labels
    /// </summary>
    /// <param name="statname"></param>
    /// <param name="statvalue"></param>
    /// <returns>The value label if there are available window places, else null</returns>
    private Label AddStat(string statname, string statvalue)
    {
        // Takes the first two remaining labels as a name/value pair and removes them, so each call
        // fills the next row. It returns null once fewer than two labels are left.
        if (m_labels.Count >= 2)
        {

            Label namelabel = m_labels[0];
            Label valuelabel = m_labels[1];
            namelabel.SetText(statname);
            valuelabel.SetText(statvalue);
            namelabel.Visible = true;
            valuelabel.Visible = true;

            m_labels.RemoveAt(0);
            m_labels.RemoveAt(0);

            return valuelabel;
        }
        return null;
    }

    /// <summary>
    /// Fills stats labels with values
    /// </summary>
    private void FillStatsLabels()
    {

        // Every label is hidden first, so only rows filled below become visible; the eight calls
        // use up to sixteen labels.
        m_labels = CanvasStats.GetAllControlsByType<Label>().ToList();
        // First reset the un-wanted label-set and overflow (whoever was there before...)
        foreach (var label in m_labels)
        {
            label.Visible = false;
        }

        ProfileStatsHolder statsHolder = SingletonBase.Instance() as ProfileStatsHolder;
        ProfileStats stats = statsHolder.Instance();

        AddStat(StringTable.Translate("StatePlayerProfile.StatsPlaytime"), GetTimeAsString(stats.GetTime()));

        string statvalue = string.Empty;
        // The raw value is multiplied by 0.001 and shown with two decimals; for example 12340
        // becomes "12.34 km".
        statvalue += (stats.GetDistance() * 0.001F).ToString("0.00") + " km";

        AddStat(StringTable.Translate("StatePlayerProfile.StatsDistance"), statvalue);

        // Uses up one pair of labels as a visible blank spacer row.
        AddStat(string.Empty, string.Empty);

        AddStat(StringTable.Translate("StatePlayerProfile.StatsStart"), string.Empty + stats.GetStarts());

        AddStat(StringTable.Translate("StatePlayerProfile.StatsFinished"), string.Empty + stats.GetCompetitions());

        AddStat(StringTable.Translate("StatePlayerProfile.StatsCrashes"), string.Empty + stats.GetCrashes());

        float heightInMeters = stats.GetMaxJumps() * 0.001F;
        statvalue = string.Empty + heightInMeters.ToString("0.00") + " m";
        AddStat(StringTable.Translate("StatePlayerProfile.StatsJump"), (string.Empty + statvalue));

        // The sign is dropped; for example a raw value of -10000 becomes "36.00 km/h".
        float speedInMetersPerSecond = Mathf.Abs(stats.GetTopSpeed() * 3.6f * 0.001F);
        statvalue = string.Empty + speedInMetersPerSecond.ToString("0.00") + " km/h";
        AddStat(StringTable.Translate("StatePlayerProfile.StatsSpeed"), (string.Empty + statvalue));
    }

    /// <summary>
    /// Validates nickname input, via regex and 
    /// checks if the name is filtered out
    /// </summary>
    /// <returns></returns>
    private bool checkNickname()
    {
        string name = this.TextInputEnterNick.GetText();
        var check = false;
        // Accepts 3 to 13 ASCII letters, digits or underscores; "ab" fails and "Player_01" passes.
        check = Regex.IsMatch(name, "^[A-Za-z0-9_]{3,13}$");
        bool filtered = this.TextInputEnterNick.GetChildren();
        return check && filtered;
    }

    #endregion
}
