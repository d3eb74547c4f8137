using System;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using Core;
using Object = UnityEngine.Object;

/// <summary>
/// A grouping section, lets you specify parts of an app's file list.
/// </summary>
[ProtoContract(Name = "5")]
[XmlType("AppSectionPackages")]
public class XmlAppSectionPackages : XmlSection
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlAppPackage[] Packages;

    /// <summary>
    /// Lets you retrieve a package based on it's template id.
    /// Removes the last part of the template id, if it is an extension (like .mp4).
    /// Returns null if the given template id was not found.
    /// </summary>
    /// <param name="packageId">the package template id to look for</param>
    public XmlAppPackage GetPackageTemplate(MagicBuildTarget buildTarget, String packageId)
    {
        // Only a dot after the first character counts: "intro.mp4" gives "intro", "a.b.mp4" gives
        // "a.b", and ".mp4" stays as it is.
        var extensionIndex = packageId.LastIndexOf('.');
        if (extensionIndex > 0)
        {
            packageId = packageId.Remove(extensionIndex);
        }

        // Packages and packageId must not be null. The first package for the target with that id
        // wins.
        return Packages
                .Where(pack => ArrayExtensions.ContainsTarget(pack.Platforms, buildTarget) && pack.TemplateId.Equals(packageId))
                .FirstOrDefault();
    }
}
