using System.Xml.Serialization;

    /// <summary>
    /// The client version that the update manager keeps in the data folder (cachedversion.xml).
    /// </summary>
    [XmlType("CachedVersionInfo")]
    public class XmlCachedVersionInfo
    {
        /// <summary>
        /// Attributes missing from the file keep their defaults: 0, false and null.
        /// </summary>
        [XmlAttribute]
        public int Id;

        [XmlAttribute]
        public bool SafeMode;

        [XmlAttribute]
        public string BuildId;
    }
