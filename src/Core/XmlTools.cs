using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Core
{
    /// <summary>
    /// Reads and writes the XML of settings and saved data. The root element of a document names its type
    /// (the type's XmlType, else its class name); types marked [XmlDynamicType] may stand where their base type is declared.
    /// </summary>
    public class XmlTools
    {
        /// <summary>
        /// These caches are built on first use and never refreshed.
        /// </summary>
        private static Dictionary<string, Type> s_typesByName;
        private static Type[] s_dynamicTypes;
        private static Dictionary<string, XmlSerializer> s_serializers = new Dictionary<string, XmlSerializer>();

        public static T LoadXml<T>(string path, bool trace) where T : class
        {
            return LoadXml(path, typeof(T), trace) as T;
        }

        /// <summary>
        /// Loads a document from a file, or from Resources for a path below "Assets/Resources/".
        /// Returns null when the file is missing or does not hold the type.
        /// </summary>
        public static object LoadXml(string path, Type type, bool trace)
        {
            string text = Globals.ReadTextFileOrNull(path, trace);
            return text == null ? null : LoadXmlFromString(text, type, trace);
        }

        public static object LoadXmlFromString(string text, Type type, bool trace)
        {
            XmlDocument document = new XmlDocument();
            try
            {
                document.LoadXml(text);
            }
            catch (XmlException e)
            {
                // Malformed text gives null, just as a missing file does.
                if (trace) Globals.ReportException("XmlTools: could not parse document", e);
                return null;
            }
            return LoadXml(document.DocumentElement, type, trace, null);
        }

        /// <summary>
        /// Reads one element; without a type, the element's name picks it.
        /// </summary>
        public static object LoadXml(XmlNode node, Type type, bool trace, Type[] extraTypes)
        {
            // With no type given, the root element's name selects it; an unknown name yields null
            // instead of throwing.
            if (type == null && !GetTypesByName().TryGetValue(node.Name, out type))
            {
                if (trace) Globals.ReportError("XmlTools: no type is named '" + node.Name + "'");
                return null;
            }
            try
            {
                using (XmlNodeReader reader = new XmlNodeReader(node))
                {
                    return CreateSerializer(type, node.Name, extraTypes).Deserialize(reader);
                }
            }
            catch (InvalidOperationException e)
            {
                // XmlSerializer wraps the real cause in InvalidOperationException, so the inner
                // exception is the one reported.
                if (trace) Globals.ReportException("XmlTools: could not read '" + node.Name + "' as " + type.Name, e.InnerException ?? e);
                return null;
            }
        }

        public static void SaveXml(string path, object value)
        {
            Globals.WriteFile2(path, Encoding.UTF8.GetBytes(ToXml(value)));
        }

        /// <summary>
        /// Writes the value as an element of the document (not yet placed in it).
        /// </summary>
        public static XmlNode CreateNode(XmlDocument document, object value)
        {
            XmlDocument own = new XmlDocument();
            // A node belongs to the document that made it, so the value is written into its own
            // document and then imported.
            own.LoadXml(ToXml(value));
            return document.ImportNode(own.DocumentElement, true);
        }

        public static T Clone<T>(T value) where T : class
        {
            if (value == null) return null;
            // The copy goes through XML, so only what XmlSerializer writes survives; it keeps the
            // value's runtime type.
            return LoadXmlFromString(ToXml(value), value.GetType(), true) as T;
        }

        public static string GetXmlTypeName(Type type)
        {
            XmlTypeAttribute xmlType = (XmlTypeAttribute)Attribute.GetCustomAttribute(type, typeof(XmlTypeAttribute), false);
            return xmlType != null && !string.IsNullOrEmpty(xmlType.TypeName) ? xmlType.TypeName : type.Name;
        }

        private static string ToXml(object value)
        {
            using (StringWriter writer = new StringWriter())
            {
                // The root element takes the XmlType name, so a saved document can be loaded again
                // by name alone.
                CreateSerializer(value.GetType(), GetXmlTypeName(value.GetType()), null).Serialize(writer, value);
                return writer.ToString();
            }
        }

        // a serializer made with these arguments is compiled anew each time: each type and root gets one, kept
        private static XmlSerializer CreateSerializer(Type type, string rootName, Type[] extraTypes)
        {
            if (s_dynamicTypes == null)
            {
                // Dynamic types are gathered once from this assembly and passed to every
                // serializer as extra types.
                s_dynamicTypes = typeof(XmlTools).Assembly.GetTypes().Where(t => t.IsDefined(typeof(XmlDynamicTypeAttribute), false)).ToArray();
            }
            // The type is left out of its own extra types.
            Type[] types = s_dynamicTypes.Where(t => t != type).Concat(extraTypes ?? new Type[0]).ToArray();
            // The key holds type, root name and extra types, so one type read under two root names
            // gets two serializers.
            string key = type.AssemblyQualifiedName + "|" + rootName + "|" + string.Join(",", types.Select(t => t.FullName).ToArray());
            XmlSerializer serializer;
            if (!s_serializers.TryGetValue(key, out serializer))
            {
                serializer = new XmlSerializer(type, null, types, new XmlRootAttribute(rootName), null);
                s_serializers[key] = serializer;
            }
            return serializer;
        }

        private static Dictionary<string, Type> GetTypesByName()
        {
            if (s_typesByName == null)
            {
                s_typesByName = new Dictionary<string, Type>();
                // Only public, concrete, non-generic classes can be picked by element name.
                foreach (Type type in typeof(XmlTools).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.IsPublic))
                {
                    string name = GetXmlTypeName(type);
                    // On a name clash, a type renamed by XmlType replaces one that only has that
                    // class name; among plain class names the first found stays.
                    if (!s_typesByName.ContainsKey(name) || name != type.Name) s_typesByName[name] = type;
                }
            }
            return s_typesByName;
        }
    }
}
