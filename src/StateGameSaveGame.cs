using Magic.Game.Common.Profile;

/// <summary>
/// Handles saving the game with online progression.
/// </summary>
public class StateGameSaveGame : StateSaveGame {
    public StateGameSaveGame() {
    }

    /// <summary>
    /// Marks the current profile as saved online and saves it.
    /// </summary>
    public void SaveOnline() {
        // Mark the profile as saved online.
        XmlProfile localp = State.EnsureRoot<ProfileManager>().CurrentProfile;
        localp.Player.OnlineSaved = true;
        localp.Settings.OnlineSaved = true;
        localp.Controls.OnlineSaved = true;
        // The flags are set before SaveAndClose, so the written profile carries them.
        localp.Progress.OnSendSuccess();
        SaveAndClose();
    }
}
