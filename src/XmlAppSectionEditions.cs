using System;
using System.Linq;
using System.Xml.Serialization;

using ProtoBuf;

using Object = UnityEngine.Object;

/// <summary>
/// A section containing a list of available data editions (or data branches/packages).
/// Each edition defines its supported languages.
/// </summary>
[ProtoContract(Name = "4")]
[XmlType("AppSectionEditions")]
public class XmlAppSectionEditions : XmlSection
{
    /// <summary>
    /// IsRequired writes the field even when empty, and the empty-array default keeps GetEdition
    /// from iterating null on a fresh instance.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    [XmlArray]
    public XmlAppEdition[] Editions = new XmlAppEdition[0];

    /// <summary>
    /// Lets you retrieve an Edition based on an id.
    /// Returns null if the given editionId was not found.
    /// </summary>
    /// <param name="editionId">The id to look for.</param>
    public XmlAppEdition GetEdition(String editionId)
    {
        // string.Equals is ordinal and case-sensitive; the first match is returned and later
        // duplicates are ignored.
        return Editions
            .Where(edition => edition.Id.Equals(editionId))
            .FirstOrDefault();
    }
}
