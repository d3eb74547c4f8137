/*
 * Wraps a native web-view plugin. OpenUrl adds query parameters and sends an Open request, which
 * ProcessMessage handles by opening the URL through Unity. While the plugin is active, the escape
 * binding is sent as a back-press.
 */
using Core;
using UnityEngine;

public class WebViewPluginManager : PluginManager
{
	protected override string GetClassName()
	{
		return "WebViewPlugin";
	}
    
	public void OpenUrl(string targetURL)
	{
		AppendQueryParams(ref targetURL);
		Globals.LogCategoryTrace(LogCat.PLUGINS, "WebView opening url: " + targetURL);
		this.SendRequest("Open", new string[] { targetURL });
	}
	
	/// <summary>
	/// Appends with &amp; when the URL already has a query, else with ?: "page?a=1" becomes
	/// "page?a=1&amp;target=mobile&amp;lang=" plus the current language, followed by fixed app and
	/// platform values.
	/// </summary>
	public void AppendQueryParams(ref string targetURL)
	{
		if (targetURL.Contains ("?"))
			targetURL += "&";
		else 
			targetURL += "?";
		targetURL += "target=" + "mobile";
		targetURL += "&lang=" + State.EnsureRoot<UserConfigManager> ().Config.Language;
		targetURL += "&app=" + "com.valmebex.oc18.mobile";
		targetURL += "&platform=" + "Android";
	}

	protected override string ProcessMessage(string methodName, out string pluginResult, params string[] args)
	{
		switch (methodName)
		{
		case "Open":
			Application.OpenURL(args[0]);
			pluginResult = "close";
			return null;
		}
		// Other method names go to the base with an empty argument array.
		return base.ProcessMessage(methodName, out pluginResult, new string[0]);
	}
	
	public override void OnEvent(object message, ref bool isConsumed)
	{
		if (message is EscapeBinding && this.IsActive())
		{
			this.SendRequest("onBackPressed", new string[0]);
			// The event is marked consumed but still passed on to the base.
			isConsumed = true;
		}
		base.OnEvent(message, ref isConsumed);
	}
}
