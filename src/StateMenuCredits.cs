using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Core;
using Magic;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateMenuCredits : State {
	public Button ButtonBack;
	public Button ButtonWeb;
	public Button ButtonMail;
	public Canvas CanvasClickArea;
	public Text TextRevision;

	float scrollSpeed;
	LinkedList<Text> TextToMove;
	float moveDist;
	public override void OnActivate()
	{
		SetRootControl((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGuiSource(this, "StateMenuCredits", null));
		ButtonBack.OnClick = delegate
		{
			this.ChangeToState(PreviousState);
		};

		ButtonWeb.OnClick = delegate
		{
		    this.AddSingletonNode<WebViewPluginManager>().OpenUrl("https://slopes.example/oc18m/web/index.php?nav=home");
		};

		ButtonMail.OnClick = new Action<Button>(mailClick);

		// rev number
		TextRevision.SetText("OC:18 Mobile " + " " + "v1.01");

		// Scrolling text
		Control o = RootControl as Control;
		if (o != null)
		{
			TextToMove = new LinkedList<Text>();
			TextToMove.AddFirst((Text) o.GetControlById<Text>("Text"));
			o.LayoutChanged = ScrollText;
		}
		moveDist = 0;
		scrollSpeed = Screen.height * 0.1f;  // speed
		// start
		ScrollText();
	}

	public override void OnEscapeEvent(ref bool handled) {
		if (!State.EnsureRoot<WebViewPluginManager>().IsActive ()) {
			handled = true;
			this.ChangeToState (PreviousState);
		} else {
			handled = false;
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (!State.EnsureRoot<WebViewPluginManager>().IsActive()) {
			// animate text
			moveDist += Time.deltaTime*scrollSpeed;
			ScrollText();

		}

		// page click
		if (Input.GetMouseButtonDown(0) && (CanvasClickArea.IsMouseOver() && !State.EnsureRoot<WebViewPluginManager>().IsActive()))  this.ChangeToState(PreviousState);
	}

	protected virtual void OnReady()
	{
	}


	// this command moves the texts upwards and controls if there is still some text in the canvas area
	void ScrollText()
	{
		bool scrollActive = false;
		foreach (Text t in TextToMove)
		{
			// move a text
			t.MoveToY(Screen.height - moveDist + 0.5f);

			// check if still textpart is seen - if not terminate view
			scrollActive |= (t.GetBounds().y + t.GetBounds().height > 0);
		}
		if (!scrollActive) ChangeToState(PreviousState);
	}


	public static void OpenFeedbackMail() {
	string plat;
#if UNITY_IOS
	plat = "iOS";
#elif UNITY_ANDROID
	plat = "Android";
#else
	plat = "Unknown";
#endif

	// store body messsage to send as GET with URL-encoded string
	string bodyMessage = StringTable.TranslateWithDefault("FeedbackBody."+plat, StringTable.Translate("FeedbackBody"));
	// same for the subject
	string subjectMessage = StringTable.Translate("FeedbackSubject");

	// new email as destination
	const string mailAdress= "service@slopes.example";

	// replace placeholders in mail text
	bodyMessage = bodyMessage.Replace("%product%", "Alpine Rush OC:18"); // product from app
	bodyMessage = bodyMessage.Replace("%platform%", plat); // platform Android, iOS, Windows Phone, ...
	bodyMessage = bodyMessage.Replace("%device%", DeviceInfo.D()); // device type
	bodyMessage = bodyMessage.Replace("%version%", "v1.01");

	
	// URL encode the spaced message (%20 instead of + for mail client)
	bodyMessage = WWW.EscapeURL(bodyMessage);
	subjectMessage = WWW.EscapeURL(subjectMessage);
	bodyMessage = bodyMessage.Replace("+", "%20");
	subjectMessage = subjectMessage.Replace("+", "%20");

	// build complete end user mailto:
	string mailToString = "mailto:" + mailAdress + "?subject=" + subjectMessage + "&body=" + bodyMessage;

	Globals.TraceCategoryMessage (LogCat.DEFAULT, "triggering send mail "+mailToString, null);
	// run it
	Application.OpenURL(mailToString);
	}

	private static void mailClick(Button button)
	{
		OpenFeedbackMail();
	}
}
