/*
 * Package description that can be read as XML and as protobuf, with fixed protobuf field numbers.
 * It holds bundle URLs, build constants, bundle, DLC and scene imports, platforms and servers.
 * GetBundles turns the package's bundle imports into full bundle definitions, looked up in the
 * bundles section of the loaded app config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Bitwise;
using Core;
using ProtoBuf;

/// <summary>
/// App package.
/// </summary>
[XmlType("Package")]
[ProtoContract]
public class XmlAppPackage
{
    [XmlAttribute]
    [ProtoMember(4)]
    public string BundleUrlDev;

    [XmlAttribute]
    [ProtoMember(3)]
    public string BundleUrlLiveAndTest;

    [XmlArray]
    [XmlArrayItem("BuildConstant")]
    [ProtoMember(2)]
    public XmlBuildConstant[] BuildConstants;

    [ProtoMember(1)]
    public string AndroidSettings;

    [XmlArray]
    [XmlArrayItem("Bundle")]
    [ProtoMember(5)]
    public XmlAppBundleImport[] Bundles;

    [XmlArray]
    [XmlArrayItem("DlcBundle")]
    [ProtoMember(13)]
    public XmlAppDlcBundleImport[] DlcBundles;

    [ProtoMember(6)]
    public XmlGameSettingsBase GameSettings;

    [XmlArray]
    [XmlArrayItem("Platform")]
    [ProtoMember(7)]
    public MagicBuildTarget[] Platforms;

    [ProtoMember(8)]
    public XmlAppPreprocessing Preprocessing;

    [ProtoMember(9)]
    public string ProductIdentifier;

    [ProtoMember(10)]
    public string ProductName;

    [XmlArray]
    [XmlArrayItem("Scene")]
    [ProtoMember(11)]
    public XmlAppSceneImport[] Scenes;

    [XmlArray]
    [XmlArrayItem("Server")]
    [ProtoMember(12)]
    public XmlAppServer[] Servers;

    public string TemplateId
    {
        // This getter reads through GameSettings, so it throws when GameSettings is null.
        get { return GameSettings.PackageId; }
    }

    /// <summary>
    /// Communicates with AppConfig - so only call during runtime!
    /// </summary>
    /// <param name="buildTarget"></param>
    /// <param name="predicate"></param>
    /// <returns></returns>
    public IEnumerable<XmlAppBundle> GetBundles(MagicBuildTarget buildTarget, Predicate<XmlAppBundleImport.DeployType> predicate, int bundleLevel) {
        var result = new List<XmlAppBundle>();
        // A package without bundle imports yields an empty list, not null.
        if (Bundles == null) return result;

        var bundles = AppConfig.GetSection<XmlAppSectionBundles>();
        // An import passes only if the predicate accepts its deploy type for this target and its
        // BundleLevel is at most bundleLevel. For example, with bundleLevel 1, imports of levels 0
        // and 1 pass and level 2 is skipped.
        foreach (XmlAppBundleImport xmlAppBundleImport in Bundles.Where(bundle => predicate(bundle.GetDeployType(buildTarget)) && bundle.BundleLevel <= bundleLevel)) {
            XmlAppBundle xmlAppBundle = bundles.GetBundle(buildTarget, xmlAppBundleImport.Id);
            // An import with no matching definition is reported and dropped, so the result can be
            // shorter than the filtered imports.
            if (xmlAppBundle == null)
                Globals.ReportErrorCategory(LogCat.BUILD, "bundle " + xmlAppBundleImport.Id + " not defined in SectionBundles", null);
            else result.Add(xmlAppBundle);
        }
        return result;
    }
}
