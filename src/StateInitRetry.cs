/*
 * Retry screen drawn with immediate-mode GUI on each RefreshRoot call. It loads the splash texture
 * once, builds its label style and rectangles lazily from the application skin or the default
 * skin, and shows a failure caption with Retry and Cancel buttons in German or English. Retry
 * removes this node, which StateInitApplication reacts to; Cancel stores the client version in
 * safe mode before restarting the application.
 */
using UnityEngine;

public class StateInitRetry : State
{
    private Texture2D _background;
    private Rect _downloadRect;
    private Rect _labelRect;
    private Rect _okRect;

    private GUIStyle _labelStyle;

    private bool _loadingFromWebFailed;

    public override void RefreshRoot() {
        base.RefreshRoot();

        if (!_loadingFromWebFailed && _background == null) {
            _background = StateInitBackground.LoadTexture(StateInitBackground.BACKGROUND_TEX);
            // A failed load sets the flag, so later frames do not repeat the resource lookup.
            _loadingFromWebFailed = _background == null;
        }

        GUISkin skin = MagicApplication.RefreshRoot().GuiSkin != null ? MagicApplication.RefreshRoot().GuiSkin : GUI.skin;
        if (skin != null) {
            if (_labelStyle == null) {
                _labelStyle = new GUIStyle(skin.FindStyle("Label")) {
                    alignment = TextAnchor.MiddleCenter,
                    normal = {textColor = Color.black}
                };
                // Sizes scale against a reference height of 320. At a screen height of 640 the
                // scale is 2, so each button is 200 by 50 and the two buttons sit 40 px apart
                // around the centre. The rectangles are built only with the style, so they keep
                // the screen size of that first frame.
                float scale = Screen.height / 320f;
                _labelRect = new Rect(0, Screen.height - 50f * scale, Screen.width, 25f * scale);
                _downloadRect = new Rect(Screen.width / 2f - (110 * scale), Screen.height - 25f * scale, 100f * scale, 25f * scale);
                _okRect = new Rect(Screen.width / 2f + (10 * scale), Screen.height - 25f * scale, 100f * scale, 25f * scale);
            }
        }

        GUI.Label(_labelRect, GetDownloadFailedCaptionString(), _labelStyle);
        if (GUI.Button(_downloadRect, GetDownloadAgainString())) RemoveSelf();
        if (GUI.Button(_okRect, GetOkString())) {
            EnsureRoot<UpdateManager>().OnPreUpdate();
            MagicApplication.RestartApplication();
        }
    }

    private string GetOkString() {
        SystemLanguage systemLanguage = Application.systemLanguage;
        if (systemLanguage != SystemLanguage.German) return "Cancel";
        return "Abbrechen";
    }

    private string GetDownloadFailedCaptionString() {
        SystemLanguage systemLanguage = Application.systemLanguage;
        if (systemLanguage != SystemLanguage.German) return "Download failed";
        return "Download fehlgeschlagen";
    }

    private string GetDownloadAgainString() {
        SystemLanguage systemLanguage = Application.systemLanguage;
        if (systemLanguage != SystemLanguage.German) return "Retry";
        return "Wiederholen";
    }
}
