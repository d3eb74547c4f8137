/*
 * Full-screen error state: each OnGUI call stretches a one-pixel blue texture over the screen and
 * draws Message, a blank line and ExtraMessage centred in white.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

internal class StateFatalError : State
{
	public string ExtraMessage;

	public string Message;

	private Texture2D backgroundTexture;

	private GUIStyle labelStyle;

	public StateFatalError()
	{
	}

	public void OnGUI()
	{
		// Style and texture are built on the first OnGUI call, since GUI.skin may only be read
		// during OnGUI; the null style marks both as unbuilt.
		if (this.labelStyle == null)
		{
			GUIStyle gUIStyle = new GUIStyle(GUI.skin.FindStyle("label"));
			gUIStyle.alignment = TextAnchor.MiddleCenter;
			gUIStyle.normal.textColor = new Color(1f, 1f, 1f);
			this.labelStyle = gUIStyle;
			this.backgroundTexture = new Texture2D(1, 1);
			this.backgroundTexture.SetPixel(0, 0, Color.blue);
			this.backgroundTexture.Apply(false, true);
		}
		Rect position = new Rect(0f, 0f, (float)Screen.width, (float)Screen.height);
		GUI.DrawTexture(position, this.backgroundTexture, ScaleMode.StretchToFill);
		GUI.Label(position, this.Message + "\n\n" + this.ExtraMessage, this.labelStyle);
	}
}
