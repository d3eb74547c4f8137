/*
 * Sends requests to an Android Java plugin object and puts the replies in ReturnParams.
 * SendRequest calls the plugin; if no plugin object is available, ProcessMessage supplies a
 * pending message instead. UpdateOrdered hands that message to Callback once ResponseDueTime has
 * passed. Callback splits the reply and calls RemoveSelf if the state is active.
 * SendRequestForResult reads a string from the plugin directly and returns empty when there is no
 * plugin. The Java object is looked up once and then cached.
 */
using Bitwise;
using Core;
using UnityEngine;

//jumps to mobile when game is running. Prevents actions being called in sequence (pure async function not supportes by unity)
public abstract class PluginManager : State
{
    protected PluginManager() { }

    protected abstract string GetClassName();
    const string BaseClassName = "AndroidPlugin";
    const string PackageName = "com.valmebex.oc18.mobile";

    public string[] ReturnParams;

    protected double ResponseDueTime;
    protected string PendingMessage;
    protected AndroidJavaObject javaObject;

    public override void UpdateOrdered()
    {
        // Nothing is delivered before the due time set by SendRequest; with a delay of 0, a
        // pending message goes out on the next update.
        if (ResponseDueTime > Globals.RealtimeSinceStartup()) //can be used to simulate network delay
            return;

        if (!string.IsNullOrEmpty(PendingMessage))
        {
            // Cleared before Callback so the message is delivered only once, and a new message set
            // during Callback is kept.
            var msgs = PendingMessage;
            PendingMessage = null;
            Callback(msgs);
        }

        base.UpdateOrdered();
    }

    public virtual void SendRequest(string methodName, params string[] args)
    {
        // The due time only delays delivery of a pending message; a real plugin call is made at
        // once.
        ResponseDueTime = Globals.RealtimeSinceStartup() + Globals.GetDialogSettings().GsSimulateNetworkDelay;
        // Cleared so GetRoot reports false until a new reply has been parsed.
        ReturnParams = null;
        SendToPlugin(methodName, args);
    }

    public string SendRequestForResult(string methodName, params string[] args)
    {
        ReturnParams = null;
        return ReadFromPlugin(methodName, args);
    }

    protected virtual void Callback(string message)
    {
        // Replies are split on semicolons, e.g. "a;b;" gives three entries, the last one empty; a
        // null or empty message leaves ReturnParams null.
        if (!string.IsNullOrEmpty(message))
            ReturnParams = message.Split(';');

        if (IsActive())
            RemoveSelf();
    }

    /// <summary>
    /// The base version gives no callback name, so without a plugin PendingMessage stays null and
    /// Callback never runs.
    /// </summary>
    protected virtual string ProcessMessage(string methodName, out string callbackName, params string[] args)
    {
        string result = null;
        callbackName = null;

        return result;
    }

    public bool GetRoot()
    {
        // True once a reply with at least one entry has been stored.
        return ReturnParams != null && ReturnParams.Length > 0;
    }

    public void EnsureRoot()
    {
        string result = string.Empty;
        // ReturnParams must not be null here, or the loop throws; each entry is logged followed by
        // a space.
        foreach (var str in ReturnParams)
            result += str + " ";

        Globals.LogCategoryTrace(LogCat.PLUGINS, "return params: " + result);
    }

    /// <summary>
    /// Without a plugin object, the callback name returned by ProcessMessage becomes
    /// PendingMessage.
    /// </summary>
    void SendToPlugin(string methodName, string[] args)
    {
        var plugin = GetPluginObject();
        if (plugin != null)
            plugin.Call(methodName, args);
        else
            ProcessMessage(methodName, out PendingMessage, args);
    }

    string ReadFromPlugin(string methodName, string[] args)
    {
        var plugin = GetPluginObject();
        return plugin == null ? string.Empty : plugin.Call<string>(methodName, args);
    }

    AndroidJavaObject GetPluginObject()
    {
        // The lookup runs only while nothing is cached, so a failed lookup is tried again on the
        // next call.
        if (javaObject == null)
        {
            XmlLocalSettingsDialogApp remoteSettings = SettingsLoader.Get<XmlLocalSettingsDialogApp>();
            XmlAppSectionPackages packages = AppConfig.GetSection<XmlAppSectionPackages>();
            // If no package template exists for the Android build target and the selected package,
            // no lookup is done and null is returned.
            XmlAppPackage package = packages.GetPackageTemplate(Globals.AndroidBuildTarget(), remoteSettings.BsSelectedPackage);

            if (package != null)
            {
                // JNI calls need the current thread to be attached; 0 means success.
                int attachCode = AndroidJNI.AttachCurrentThread();
                if (attachCode == 0)
                {
                    string fullName = PackageName + "." + BaseClassName;
                    // JNI class names use slashes, e.g. a.b.C becomes a/b/C.
                    fullName = fullName.Replace('.', '/');

                    // A zero reference means the class was not found.
                    if (AndroidJNI.FindClass(fullName).ToInt64() != 0)
                    {
                        using (AndroidJavaClass jc = new AndroidJavaClass(fullName))
                        {
                            if (jc != null)
                            {
                                // The plugin instance is read from a static field on the base
                                // class, named by GetClassName.
                                javaObject = jc.GetStatic<AndroidJavaObject>(GetClassName());

                                if (javaObject == null)
                                    Globals.ReportError("PluginManager: failed to get java object for class '" + GetClassName() + "'", null);
                            }
                            else
                                Globals.ReportError("PluginManager: failed to get java class '" + PackageName + ".AndroidPlugin', baseClassName = " + fullName, null);
                        }
                    }
                    else
                    {
                        // A failed FindClass leaves a pending Java exception, which is cleared
                        // before any further JNI use.
                        AndroidJNI.ExceptionClear();
                        Globals.ReportError("PluginManager: failed to find java class '" + PackageName + ".AndroidPlugin'", null);
                    }
                }
                else
                    Globals.ReportError("PluginManager: failed to attach to current thread.", null);
            }
        }

        return javaObject;
    }
}
