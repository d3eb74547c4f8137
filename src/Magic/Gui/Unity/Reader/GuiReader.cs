/*
 * Builds a tree of GUI controls from a Flex-style XML document whose root is mx:Application,
 * loaded as text assets from the resource paths and their dependency subfolders. LoadGuiSource
 * loads the document and resolves a style set into the static Styles field. It does this from a
 * referenced stylesheet (cached per file) or from inline style nodes. It then builds the root
 * Canvas and lets ParseDOM recurse through the child nodes. For each node, ParseDOM offers the
 * node to the factories in ParserPriorityOrder until one returns a control. While Styles is set,
 * the Try*Attribute helpers fall back from a node's own attribute to its class, type and global
 * styles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Bitwise;
using Core;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Grid = Magic.Gui.Unity.Controls.Grid;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Magic.Gui.Unity.Reader
{
    public static class GuiReader
    {
        /// <summary>
        /// Private, so only LoadGuiSource can catch it, and it turns the exception into a null
        /// result.
        /// </summary>
        private class GuiReaderException : CodecException
        {
            public GuiReaderException(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Assigned at the start of each LoadGuiSource and set back to null once ParseDOM returns.
        /// Attribute lookups only see style fallbacks while it is set.
        /// </summary>
        private static Styles Styles;
        /// <summary>
        /// Keyed by the style file name after ".css" is replaced by ".xml". Nothing here removes
        /// entries, so a stylesheet is read at most once per name.
        /// </summary>
        private static Dictionary<string, Styles> StylesCache = new Dictionary<string, Styles>();

        /// <summary>
        /// The first factory that returns a non-null control claims the node, so the order decides
        /// which control type wins when several could match.
        /// </summary>
        private static List<Func<State, XmlNode, Control>> ParserPriorityOrder = new List<Func<State, XmlNode, Control>> { Label.Create, Canvas.Create, Grid.Create, GridRow.Create, GridItem.Create, Image.Create, ImageSequence.Create, Button.Create, CheckBox.Create, Slider.Create, TextInput.Create, RadioButton.Create, Text.Create };

        /// <summary>
        /// Reads only class styles. val is empty when no styles are loaded or the section is
        /// missing, but it becomes null when the section exists and lacks the id, because
        /// Dictionary.TryGetValue sets the default value.
        /// </summary>
        public static void TryGetStyleProperty(string section, string id, out string val)
        {
            val = string.Empty;
            Dictionary<string, string> properties;
            if (Styles != null && Styles.classStyles.TryGetValue(section, out properties))
                properties.TryGetValue(id, out val);
        }

        /// <summary>
        /// The file name first goes through StringTable with itself as the default, so a
        /// translation entry can redirect to another file. Resource paths are tried in order, and
        /// the first document found is the only one used. A GuiReaderException on it returns null
        /// without trying later paths.
        /// </summary>
        public static Control LoadGuiSource(State state, string guiSourceFile, List<string> allowedLanguages = null)
        {
            foreach(var xmlSourcePath in State.EnsureRoot<ResourceMapper>().GetResourcePaths())
            {
                try
                {
                    var doc = LoadDocument(xmlSourcePath, StringTable.TranslateWithDefault(guiSourceFile, guiSourceFile));
                    if(doc == null)
                        continue;

                    var nm = new XmlNamespaceManager(doc.NameTable);
                    // The prefix must be registered for the XPath "mx:Application" to resolve, so
                    // the root element has to be in this namespace URI.
                    nm.AddNamespace("mx", "library://ns.adobe.com/flex/mx");
                    var docRoot = doc.SelectSingleNode("mx:Application", nm) as XmlElement;

                    if (docRoot == null)
                        throw new GuiReaderException("mx:Application missing");

                    // Stamps the source name onto the root element before styles and the root
                    // control are built from it.
                    docRoot.SetAttribute("id", guiSourceFile);

                    // A stylesheet referenced through fx:Style takes precedence, and inline styles
                    // are collected only when none is found.
                    Styles =
                        FetchStylesFromDOM(state, docRoot)
                        ?? CollectStyles(docRoot);

                    Control result = Canvas.Create(state, docRoot);

                    if (result == null)
                        throw new GuiReaderException("failed to create root control");

                    // Attribute helpers called while the children are parsed can still fall back
                    // to the loaded styles, so Styles is cleared only afterwards.
                    ParseDOM(result, docRoot, allowedLanguages);
                    Styles = null;

                    result.SetId(guiSourceFile);

                    return result;
                }
                catch (GuiReaderException e)
                {
                    Globals.traceError(LogCat.GUI, "GuiReader.LoadGuiSource: loading of '" + guiSourceFile + "' failed: ", e, null);
                    return null;
                }
            }

            Globals.ReportErrorCategory(LogCat.GUI, "GuiReader.LoadGuiSource: failed to load document '" + guiSourceFile + "'", null);
            return null;
        }

        /// <summary>
        /// Parsed with the invariant culture, so "1.5" reads as 1.5 on any system locale. A
        /// missing, empty or unparsable value yields defaultVal and false.
        /// </summary>
        public static bool TryGetFloatAttribute(XmlNode node, string id, out float val, float defaultVal)
        {
            if (TryGetStringAttribute(node, id, out string temp, string.Empty))
                try
                {
					val = Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException) { }
                catch (OverflowException) { }

            val = defaultVal;
            return false;
        }

        public static bool TryGetIntAttribute(XmlNode node, string id, out int val, int defaultVal)
        {
            if (TryGetStringAttribute(node, id, out string temp, string.Empty))
                try
                {
                    // Convert.ToInt32(string) parses with the current culture and accepts integers
                    // only. "300" gives 300, while "12.5" throws FormatException and falls back to
                    // defaultVal.
                    val = Convert.ToInt32(temp);
                    return true;
                }
                catch (FormatException) { }
                catch (OverflowException) { }

            val = defaultVal;
            return false;
        }

        /// <summary>
        /// The same as TryGetFloatAttribute, except that the default can be null to signal an
        /// absent value.
        /// </summary>
        public static bool TryGetNullableFloatAttribute(XmlNode node, string id, out float? val, float? defaultVal)
        {
            if (TryGetStringAttribute(node, id, out string temp, string.Empty))
                try
                {
                    val = Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException) { }
                catch (OverflowException) { }

            val = defaultVal;
            return false;
        }

        /// <summary>
        /// A trailing percent sign sets isPercent and is stripped before parsing, so "50%" gives 50
        /// and true, and "120" gives 120 and false. TrimEnd removes every trailing '%', so "50%%"
        /// also gives 50.
        /// </summary>
        public static bool TryGetPercentAttribute(XmlNode node, string id, out float? val, out bool isPercent, float? defaultVal)
        {
            if (TryGetStringAttribute(node, id, out string temp, string.Empty))
                try
                {
                    isPercent = temp.EndsWith("%");
                    val = Convert.ToSingle(temp.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
                catch (FormatException) { }
                catch (OverflowException) { }

            isPercent = false;
            val = defaultVal;
            return false;
        }

        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any case, with surrounding whitespace.
        /// "1" or "yes" throws FormatException and falls back to defaultVal.
        /// </summary>
        public static bool TryGetBoolAttribute(XmlNode node, string id, out bool val, bool defaultVal)
        {
            if (TryGetStringAttribute(node, id, out string temp, string.Empty))
                try
                {
                    val = Convert.ToBoolean(temp);
                    return true;
                }
                catch (FormatException) { }

            val = defaultVal;
            return false;
        }
        /// <summary>
        /// Lookup order is the node's own attribute, then the class style named by its styleName
        /// attribute, then the type style keyed by the element name including any prefix, then the
        /// global styles. An empty value at any level is skipped, so an empty attribute still falls
        /// through to the styles.
        /// </summary>
        public static bool TryGetStringAttribute(XmlNode node, string id, out string val, string defaultVal)
        {
            if (node.Attributes != null)
            {
                XmlNode n = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(a => a.Name == id);
                if (n != null && !string.IsNullOrEmpty(n.InnerText))
                {
                    val = n.InnerText;
                    return true;
                }
            }

            // Style fallbacks apply only while a LoadGuiSource call has Styles set.
            if (Styles != null)
            {
                if (node.Attributes != null)
                {
                    XmlNode n = node.Attributes.Cast<XmlAttribute>().FirstOrDefault(a => a.Name == "styleName");
                    if (n != null)
                    {
                        if (!string.IsNullOrEmpty(n.InnerText))
                        {
                            Dictionary<string, string> dict;
                            if (Styles.classStyles.TryGetValue(n.InnerText, out dict))
                            {
                                if (dict.TryGetValue(id, out string result) && !string.IsNullOrEmpty(result))
                                {
                                    val = result;
                                    return true;
                                }
                            }
                        }
                    }
                }

                {
                    Dictionary<string, string> dict;
                    if (Styles.typeStyles.TryGetValue(node.Name, out dict))
                    {
                        if (dict.TryGetValue(id, out string result) && !string.IsNullOrEmpty(result))
                        {
                            val = result;
                            return true;
                        }
                    }
                }

                {
                    if (Styles.globalStyles.TryGetValue(id, out string result) && !string.IsNullOrEmpty(result))
                    {
                        val = result;
                        return true;
                    }
                }
            }

            val = defaultVal;
            return false;
        }

        /// <summary>
        /// Duplicates are detected by delegate equality. New factories go to the front, so the
        /// latest registration is tried before earlier ones and before the built-in factories.
        /// </summary>
        public static void RegisterControlFactory(Func<State, XmlNode, Control> func)
        {
            if (!ParserPriorityOrder.Any(t => t == func))
                ParserPriorityOrder.Insert(0, func);
        }

        /// <summary>
        /// Removes the first equal delegate, and it can also remove a built-in factory.
        /// </summary>
        public static void UnregisterControlFactory(Func<State, XmlNode, Control> func)
        {
            ParserPriorityOrder.Remove(func);
        }

        /// <summary>
        /// Every child node is offered to the factories, text and comment nodes included. A node
        /// that no factory claims is skipped together with its whole subtree, and it is logged
        /// unless it is a comment or fx:Style. A control is attached to its parent before its own
        /// children are parsed.
        /// </summary>
        private static void ParseDOM(Control parent, XmlNode node, List<string> allowedLanguages)
        {
            foreach (XmlNode child in node)
            {
                Control childControl = null;

                using (var consEnumerator = ParserPriorityOrder.GetEnumerator())
                    while (childControl == null && consEnumerator.MoveNext())
                        childControl = consEnumerator.Current(parent.GetState(), child);

                if (childControl == null)
                    if (child.Name != "#comment" &&
                        child.Name != "fx:Style")
                        Globals.TraceCategoryMessage(LogCat.GUI, "GuiReader.AddChildren: unsupported element ('" + child.Name + "') detected ", null);

                if (childControl == null)
                    continue;

                childControl.ApplyTooltipRole();

                // With a null allowedLanguages, or a control without conditions, the control is
                // always kept.
                if (childControl.LoadConditions != null && allowedLanguages != null)
                {
                    // The first condition that equals an allowed language is returned, or null if
                    // there is none. For conditions ["de","fr"], allowed ["en","fr"] gives "fr"
                    // and the control is kept, while allowed ["en"] gives null and the control is
                    // dropped with its subtree.
                    var idx = childControl.LoadConditions.FirstOrDefault(c => allowedLanguages.Any(l => l.Equals(c)));

                    if (string.IsNullOrEmpty(idx))
                    {
                        Globals.LogCategoryTrace(LogCat.GUI, "condition doesnt match for: " + childControl.GetId());
                        continue;
                    }
                }

                parent.AddChild(childControl);

                ParseDOM(childControl, child, allowedLanguages);
            }
        }

        /// <summary>
        /// Probing order is each resource path directly, then each dependency subfolder under it.
        /// With paths A and B and dependency x, it tries A/file, A/x/file, B/file and B/x/file. The
        /// first text found is returned, or null if none is found.
        /// </summary>
        private static string GetXmlSource(State state, string file)
        {
            string source = null;
            string[] dirs = State.EnsureRoot<ResourceMapper>().GetResourcePaths();

            var deps = AppConfig.GetSection<XmlAppSectionDependencies>();

            for (int i = 0; string.IsNullOrEmpty(source) && i < dirs.Length; i++)
            {
                var tx = AssetBundleManager.LoadBundledAsset(state, dirs[i] + "/" + file, true) as TextAsset;
                if(tx != null)
                {
                    source = tx.text;
                    return source;
                }

                foreach (var dep in deps.Dependencies)
                {
                    tx = AssetBundleManager.LoadBundledAsset(state, dirs[i] + "/" + dep + "/" + file, true) as TextAsset;
                    if (tx != null)
                    {
                        source = tx.text;
                        return source;
                    }
                }
            }

            return source;
        }

        /// <summary>
        /// Probes dir/file.xml and then each dependency subfolder, and returns null if nothing is
        /// found. The resolver is cleared so external references in the document are not resolved.
        /// The text asset is unloaded once it has been parsed.
        /// </summary>
        private static XmlDocument LoadDocument(string dir, string file)
        {
            XmlDocument doc;
            var deps = AppConfig.GetSection<XmlAppSectionDependencies>();

            string path = dir + "/" + file + ".xml";
            var tx = AssetBundleManager.LoadBundledAsset(null, path, true) as TextAsset;
            if (tx != null)
            {
                doc = new XmlDocument();
                doc.XmlResolver = null;

                doc.Load(new System.IO.StringReader(tx.text));
                Resources.UnloadAsset(tx);
                return doc;
            }

            foreach (var dep in deps.Dependencies)
            {
                path = dir + "/" + dep + "/" + file + ".xml";
                tx = AssetBundleManager.LoadBundledAsset(null, path, true) as TextAsset;
                if (tx != null)
                {
                    doc = new XmlDocument();
                    doc.XmlResolver = null;

                    doc.Load(new System.IO.StringReader(tx.text));
                    Resources.UnloadAsset(tx);
                    return doc;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads straight from the file system, with FileShare.ReadWrite so a file that another
        /// process holds open for writing can still be read. Any failure returns null.
        /// </summary>
        private static XmlDocument LoadDocument(string path)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using (var stream = new System.IO.FileStream(path,
                        System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                    doc.Load(stream);

                return doc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Depth-first search for the first fx:Style element with a non-empty source. Everything
        /// from the last ".css" onward is replaced by ".xml", so "main.css" becomes "main.xml" and
        /// "a.css.bak" becomes "a.xml". The loaded Styles is cached even when no source text was
        /// found.
        /// </summary>
        private static Styles FetchStylesFromDOM(State state, XmlNode node)
        {
            if(node != null)
            {
                if (node is XmlElement eNode && eNode.Name == "fx:Style")
                {
                    if (TryGetStringAttribute(eNode, "source", out string styleFile, null) && !string.IsNullOrEmpty(styleFile))
                    {
                        var lastIndex = styleFile.LastIndexOf(".css");

                        if (lastIndex >= 0)
                        {
                            styleFile = styleFile.Substring(0, lastIndex);
                            styleFile += ".xml";
                        }
                        if (!StylesCache.TryGetValue(styleFile, out Styles result))
                        {
                            var fileSource = GetXmlSource(state, styleFile);
                            StylesCache.Add(styleFile, result = new Styles(fileSource));
                        }

                        return result;
                    }
                    else
                    {
                        // An fx:Style element without a source is searched like any other element,
                        // so a nested one can still supply the stylesheet.
                        return node.ChildNodes.Cast<XmlNode>().Select(n => FetchStylesFromDOM(state, n)).FirstOrDefault(s => s != null);
                    }
                }
                else
                {
                    return node.ChildNodes.Cast<XmlNode>().Select(n => FetchStylesFromDOM(state, n)).FirstOrDefault(s => s != null);
                }
            }

            return null;
        }

        /// <summary>
        /// Merges style sets bottom-up. Entries from the node itself win, then those from earlier
        /// children over later ones, because child maps only add keys that are still missing.
        /// Global styles are taken whole from the first child set whose globals are non-empty, and
        /// only when the current set has none.
        /// </summary>
        private static Styles CollectStyles(XmlNode node)
        {
            {
                var s = Styles.Create(node);

                foreach (var map in node.ChildNodes.Cast<XmlNode>().Select(CollectStyles).Where(st => st != null))
                    if (s == null)
                    {
                        // With no style set on the node itself, the first child's set becomes the
                        // result and later children are merged into it.
                        s = map;
                    }
                    else
                    {
                        foreach (var p in map.typeStyles)
                            if (!s.typeStyles.ContainsKey(p.Key))
                                s.typeStyles[p.Key] = p.Value;
                        foreach (var p in map.classStyles)
                            if (!s.classStyles.ContainsKey(p.Key))
                                s.classStyles[p.Key] = p.Value;
                        if(s.globalStyles.Count == 0)
                            s.globalStyles = map.globalStyles;
                    }
                return s;
            }
        }
    }
}
