/*
 * Local application settings for build and game options, readable as XML and as protobuf.
 * SetRuntimeFlags maps a set of enabled FeatureFlags onto GsRuntimeFlags, one bool per enum value
 * in Enum.GetValues order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Core;
using App.Serialization;
using ProtoBuf;

/// <summary>
/// App settings.
/// </summary>
[XmlType("ApplicationSettings")]
[ProtoContract]
public class XmlLocalSettingsApp
{
    [ProtoMember(2)] public bool BsBuildCreateNewVersion;
    /// <summary>
    /// IsRequired makes protobuf-net write this value even when it is false, so a stored false is
    /// not replaced by the true initializer on reading.
    /// </summary>
    [ProtoMember(3, IsRequired = true)] public bool BsBuildMandatoryVersion = true;
    [ProtoMember(4)] public bool BsBuildObfuscate;
    [ProtoMember(22)] public int BsBuildObfuscateType;
    [ProtoMember(5)] public string BsBuildVersionPath;
    [ProtoMember(18, IsRequired = true)] public int BsBundleLevel;
    [ProtoMember(1, IsRequired = true)] public int BsBundleSelection;
    [ProtoMember(6)] public bool BsDevBuild;
    [ProtoMember(7)] public bool BsEmptyBundles;
    [ProtoMember(8)] public bool BsEmulationBuild;
    [ProtoMember(23)] public bool BsKioskMode;
    [ProtoMember(20)] public bool BsEnableLodRenderers;
    [ProtoMember(9)] public bool BsProfiling;
    [ProtoMember(21)] public int BsTextureAtlasSize;
    [ProtoMember(12)] public bool[] GsLogCategories;
    [ProtoMember(13)] public bool[] GsRuntimeFlags;
    [ProtoMember(14)] public int[] GsRuntimeGroups;
    [ProtoMember(15, IsRequired = true)] public int GsServer;
    [ProtoMember(16, IsRequired = true)] public int GsUpdateServer;
    [ProtoMember(10, IsRequired = true)] public bool BsVersionWithChangedMainPackage = true;
    [ProtoMember(11, IsRequired = true)] public bool GsEnableUpdateManager = true;
    [ProtoMember(24, IsRequired = true)] public bool GsUseOnlineDlcs = true;

    /// <summary>
    /// Uses the XML element name BsBuildBundles instead of the field name.
    /// </summary>
    [XmlElement("BsBuildBundles")]
    [ProtoMember(19)] public bool ObsoleteBsBuildBundles;

    [ProtoMember(17)] public int[] RuntimeFlagsGroup;

    public void SetRuntimeFlags(IEnumerable<FeatureFlags> enabledFlags, bool disableAllOther = false)
    {
        var values = Enum.GetValues(typeof (FeatureFlags));
        // The array is rebuilt all false on request, when it is missing, or when its length no
        // longer matches the enum. Otherwise earlier flags stay set, because the loop only turns
        // flags on.
        if (disableAllOther || GsRuntimeFlags == null || GsRuntimeFlags.Length != values.Length)
            GsRuntimeFlags = new bool[values.Length];

        for (int i = 0; i < values.Length; i++)
        {
            // For example, with three enum values, a rebuild and enabledFlags holding only the
            // second value, the result is [false, true, false].
            if (enabledFlags.Contains((FeatureFlags) values.GetValue(i))) GsRuntimeFlags[i] = true;
        }
    }
}
