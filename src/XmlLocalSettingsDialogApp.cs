/*
 * Serializable local settings section: a target platform, many boolean flags, selection and
 * simulation values, a list of unchanged bundle names and nested XmlLocalSettingsApp settings,
 * each under a fixed protobuf member number.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract(Name = "a")]
[XmlType("ProjectSectionApplication")]
public class XmlLocalSettingsDialogApp : XmlSection {
  /// <summary>
  /// IsRequired members 2, 7, 9 and 12 are written even at their defaults, which here differ from
  /// the type defaults (StandaloneWindows, true, an empty list and 1).
  /// </summary>
  [ProtoMember(2, IsRequired = true)]
  public MagicBuildTarget BsPlatform = MagicBuildTarget.StandaloneWindows;

  [ProtoMember(7, IsRequired = true)]
  public Boolean BsTogglePackage = true;

  [ProtoMember(12, IsRequired = true)]
  public Int32 GsEditorMainBundleVersion = 1;

  /// <summary>
  /// Not initialized, so it stays null unless set or deserialized.
  /// </summary>
  [ProtoMember(1)]
  public Boolean[] BsAndroidBuildSubtarget;

  [ProtoMember(3)]
  public String BsSelectedPackage;

  [ProtoMember(4)]
  public Boolean BsToggleBuild;

  [ProtoMember(5)]
  public Boolean BsToggleChangedBundles;

  [ProtoMember(6)]
  public Boolean BsToggleLoading;

  [ProtoMember(8)]
  public Boolean BsTogglePlatform;

  /// <summary>
  /// The only member here with its own XML attribute, written as an XML array.
  /// </summary>
  [XmlArray]
  [ProtoMember(9, IsRequired = true)]
  public List<String> BsUnchangedBundles = new List<String>();

  /// <summary>
  /// Member 11 is not used by this class. Existing numbers must stay unchanged for saved data to
  /// remain readable.
  /// </summary>
  [ProtoMember(10)]
  public String BuildConfig;

  [ProtoMember(13)]
  public Boolean GsGuiDebugBorder;

  [ProtoMember(14)]
  public Boolean GsGuiDebugText;

  [ProtoMember(15)]
  public Boolean GsGuiHide;

  [ProtoMember(16)]
  public String GsSimulateInvalidBundles;

  [ProtoMember(17)]
  public float GsSimulateLoadDelay;

  [ProtoMember(18)]
  public float GsSimulateNetworkDelay;

  [ProtoMember(19)]
  public Boolean GsToggleGui;

  [ProtoMember(20)]
  public Boolean GsToggleLogCategories;

  [ProtoMember(21)]
  public Boolean GsToggleRuntimeFlags;

  /// <summary>
  /// Created by default, so the nested settings are not null after construction.
  /// </summary>
  [ProtoMember(22)]
  public XmlLocalSettingsApp Settings = new XmlLocalSettingsApp();

  [ProtoMember(23)]
  public Boolean ToggleBuildSettings;

  [ProtoMember(24)]
  public Boolean ToggleGameSettings;

  [ProtoMember(25)]
  public Boolean GsHudDebugBorder;

  [ProtoMember(26)]
  public Boolean ToggleBuildSceneOptimizations;

  [ProtoMember(27)]
  public Boolean ToggleBuildDevOptions;
}
