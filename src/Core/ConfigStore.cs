using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Core
{
    /// <summary>
    /// Holds the loaded configs (such as <see cref="Bitwise.AppConfig"/>), each a set of sections read from one XML
    /// document in Resources: the config's name is the document's, each child element of its root is a section.
    /// </summary>
    public class ConfigStore
    {
        /// <summary>
        /// Shared instance. Globals.GetConfigStore creates and keeps a separate instance of its
        /// own.
        /// </summary>
        public static readonly ConfigStore To = new ConfigStore();

        private Dictionary<Type, List<XmlSection>> m_configs = new Dictionary<Type, List<XmlSection>>();
        /// <summary>
        /// Configs registered by LoadConfig but not yet read, mapped to their document name.
        /// Sections moves an entry from here into m_configs on first access.
        /// </summary>
        private Dictionary<Type, string> m_pendingConfigs = new Dictionary<Type, string>();

        public bool Has<TConfig>()
        {
            // True for a pending config too, before its document has been read.
            return m_configs.ContainsKey(typeof(TConfig)) || m_pendingConfigs.ContainsKey(typeof(TConfig));
        }

        public bool Has<T>(Type config) where T : XmlSection
        {
            // Goes through Sections, so asking about a pending config reads its document.
            return Sections(config).OfType<T>().Any();
        }

        /// <summary>
        /// Returns the config's section of the type (or of a type derived from it), null when there is none.
        /// </summary>
        public T Get<T>(Type config) where T : XmlSection
        {
            T section = Sections(config).OfType<T>().FirstOrDefault();
            // A missing section is reported but null is still returned, so callers must check.
            if (section == null) Globals.ReportError("ConfigStore: " + config.Name + " has no section " + typeof(T).Name);
            return section;
        }

        /// <summary>
        /// Adds a section, replacing the config's section of the same type.
        /// </summary>
        public void Add<TConfig>(XmlSection section)
        {
            List<XmlSection> sections = Sections(typeof(TConfig));
            // Matches the exact runtime type, so a section of a derived type stays alongside the
            // new one.
            sections.RemoveAll(s => s.GetType() == section.GetType());
            sections.Add(section);
        }

        /// <summary>
        /// Loads a config from the document named <paramref name="name"/> (else after the last part of <paramref name="root"/>),
        /// now or on its first use. The editor's working copy of a config exists only in the Unity editor, so the
        /// player always reads the config itself.
        /// </summary>
        public void LoadConfig<TConfig>(string root, string name, Action onLoaded, bool immediately, bool copyFromEditor = true)
        {
            // Dropping the loaded sections makes the next access read the document again.
            m_configs.Remove(typeof(TConfig));
            // For example, root "Configs/App" with no name gives "App". A root without '/' is used
            // whole, since LastIndexOf returns -1.
            m_pendingConfigs[typeof(TConfig)] = string.IsNullOrEmpty(name) ? root.Substring(root.LastIndexOf('/') + 1) : name;
            if (immediately) Sections(typeof(TConfig));
            // Runs even when reading is deferred, before any section exists.
            if (onLoaded != null) onLoaded();
        }

        public void Reload<TConfig>(string root, string name, Action onLoaded, bool immediately)
        {
            LoadConfig<TConfig>(root, name, onLoaded, immediately);
        }

        private List<XmlSection> Sections(Type config)
        {
            List<XmlSection> sections;
            if (m_configs.TryGetValue(config, out sections)) return sections;
            sections = new List<XmlSection>();
            // Cached before reading, so a missing or unreadable document is not retried. The
            // config stays empty until LoadConfig is called again.
            m_configs[config] = sections;
            string name;
            if (!m_pendingConfigs.TryGetValue(config, out name)) return sections;
            m_pendingConfigs.Remove(config);
            string text = Globals.ReadTextFileOrNull("Assets/Resources/" + name + ".xml", true);
            if (text == null) return sections;
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException e)
            {
                Globals.ReportException("ConfigStore: config " + name + " could not be read", e);
                return sections;
            }
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                // Non-element children such as comments and text are skipped, as are elements that
                // don't load as an XmlSection.
                XmlSection section = node is XmlElement ? XmlTools.LoadXml(node, null, true, null) as XmlSection : null;
                if (section != null) sections.Add(section);
            }
            return sections;
        }
    }
}
