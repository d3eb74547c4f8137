/*
 * Wraps the native plugin named by GetClassName in a lazily cached root instance whose static
 * methods return the string result of a named native request. On activation it installs
 * RunOrderedUpdate as Globals.CurrentProvider only when the NativeMemoryInfo flag is on. It also
 * sends the managed trace setting as "1" or "0".
 */
using System;

using App.Serialization;
using Core;

public class NativeToolsPluginManager : PluginManager {

  /// <summary>
  /// Set by the first GetRoot call, so later calls skip EnsureRoot.
  /// </summary>
  private static NativeToolsPluginManager gameplayManager;

  protected override String GetClassName() {
    return "NativeToolsPlugin";
  }

  public override void OnActivate() {
    // set notification callback for native plugin
    if (Globals.IsRuntimeFlagEnabled(FeatureFlags.NativeMemoryInfo)) {
      Globals.CurrentProvider = RunOrderedUpdate;
    } else {
      Globals.CurrentProvider = null;
    }

    // always set the native log level to the log level specified by the mono side
    SendRequest("EnableLog", new String[] { Globals.isTrace() ? "1" : "0" });
  }

  public static NativeToolsPluginManager GetRoot() {
    if (gameplayManager == null) {
      gameplayManager = State.EnsureRoot<NativeToolsPluginManager>();
    }
    return gameplayManager;
  }

  public static String EnsureRoot() {
    return GetRoot().call("GetMemoryInfo");
  }

  public static String RunOrderedUpdate() {
    return GetRoot().call("GetTotalMemoryConsumption");
  }

  private String call(String method) {
    return SendRequestForResult(method, new String[0]);
  }
}
