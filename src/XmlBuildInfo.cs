using System.Xml.Serialization;

/// <summary>
/// What a build was made from: its id and the version of its main bundle (Resources/__VERSION__.txt).
/// </summary>
[XmlType("BuildInfo")]
public class XmlBuildInfo
{
    [XmlAttribute]
    public string BuildId;

    /// <summary>
    /// A value that is not an integer makes XmlSerializer fail on the whole document.
    /// </summary>
    [XmlAttribute]
    public int MainBundleVersion;
}
