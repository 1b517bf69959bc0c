// Stand-in for the maker's XML helper library (CyleNia.XML).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;

namespace CyleNia.XML
{
    /// <summary>Matches of one name through configuration layers, in layer order; as an XmlNode it is the last (winning) match.</summary>
    public class XmlNodes : List<XmlNode>
    {
        public XmlNodes()
        {
        }

        public XmlNodes(IEnumerable<XmlNode> nodes) : base(nodes)
        {
        }

        public static implicit operator XmlNode(XmlNodes nodes)
        {
            return nodes == null || nodes.Count == 0 ? null : nodes[nodes.Count - 1];
        }
    }

    /// <summary>Ordinary static helpers (usable with <c>using static</c>).</summary>
    public static class XmlHelper
    {
        public static XmlDocument Get(byte[] body)
        {
            if (body == null || body.Length == 0)
                return null;
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                using (MemoryStream stream = new MemoryStream(body))
                    doc.Load(stream);
                return doc;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The index-th child element; for a document, index 0 is the root element.</summary>
        public static XmlNode Node(XmlNode parent, int index)
        {
            if (parent == null || index < 0)
                return null;
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && index-- == 0)
                    return child;
            }
            return null;
        }

        /// <summary>The first child element with that name. For a document: the root if it has the name, else the root's child.</summary>
        public static XmlNode Node(XmlNode parent, string name)
        {
            return Children(parent, name).FirstOrDefault();
        }

        public static XmlNodes Node(List<XmlNode> layers, string name)
        {
            XmlNodes result = new XmlNodes();
            if (layers != null)
            {
                foreach (XmlNode layer in layers)
                    result.AddRange(Children(layer, name));
            }
            return result;
        }

        public static XmlNodes Node(XmlNodes layers, string name)
        {
            return Node((List<XmlNode>)layers, name);
        }

        /// <summary>The child elements of the winning (last) node.</summary>
        public static IEnumerable<XmlNode> Enum(XmlNodes layers)
        {
            XmlNode node = layers;
            List<XmlNode> result = new List<XmlNode>();
            if (node != null)
            {
                foreach (XmlNode child in node.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                        result.Add(child);
                }
            }
            return result;
        }

        public static string Property(XmlNode node, string name, string def)
        {
            string value = Attribute(node, name);
            return value ?? def;
        }

        public static int Property(XmlNode node, string name, int def)
        {
            int result;
            string value = Attribute(node, name);
            return value != null && int.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : def;
        }

        internal static long Property(XmlNode node, string name, long def)
        {
            long result;
            string value = Attribute(node, name);
            return value != null && long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : def;
        }

        public static bool Property(XmlNode node, string name, bool def)
        {
            string value = Attribute(node, name);
            if (value == null)
                return def;
            switch (value.Trim().ToUpperInvariant())
            {
                case "TRUE":
                case "1":
                case "YES":
                    return true;
                case "FALSE":
                case "0":
                case "NO":
                    return false;
                default:
                    return def;
            }
        }

        public static string Property(XmlNodes layers, string name, string def)
        {
            return Property(Winner(layers, name), name, def);
        }

        public static int Property(XmlNodes layers, string name, int def)
        {
            return Property(Winner(layers, name), name, def);
        }

        public static bool Property(XmlNodes layers, string name, bool def)
        {
            return Property(Winner(layers, name), name, def);
        }

        /// <summary>NAME_&lt;culture&gt; (e.g. TEXT_es-ES), then NAME_&lt;language&gt; (TEXT_es), then NAME, then def.</summary>
        public static string PropertyForCulture(XmlNode node, string name, string def)
        {
            return CultureAttribute(node, name) ?? def;
        }

        public static string PropertyForCulture(List<XmlNode> layers, string name, string def)
        {
            if (layers != null)
            {
                for (int i = layers.Count - 1; i >= 0; i--)
                {
                    string value = CultureAttribute(layers[i], name);
                    if (value != null)
                        return value;
                }
            }
            return def;
        }

        public static string PropertyForCulture(XmlNodes layers, string name, string def)
        {
            return PropertyForCulture((List<XmlNode>)layers, name, def);
        }

        public static T PropertyEnum<T>(XmlNode node, string name, T def) where T : struct
        {
            T result;
            string value = Attribute(node, name);
            return value != null && System.Enum.TryParse(value.Trim(), true, out result) ? result : def;
        }

        public static void SetProperty(XmlNode node, string name, object value)
        {
            XmlElement element = (node as XmlDocument)?.DocumentElement ?? node as XmlElement;
            if (element == null || string.IsNullOrEmpty(name))
                return;
            element.SetAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture) ?? "");
        }

        /// <summary>Appends a new element (also to a document that has no root yet).</summary>
        public static XmlNode NewNode(XmlNode parent, string name)
        {
            if (parent == null)
                return null;
            XmlDocument doc = parent as XmlDocument ?? parent.OwnerDocument;
            XmlElement element = doc.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        public static string Text(XmlNode node)
        {
            return node?.InnerText ?? "";
        }

        internal static IEnumerable<XmlNode> Children(XmlNode parent, string name)
        {
            if (parent == null || name == null)
                yield break;
            XmlDocument doc = parent as XmlDocument;
            if (doc != null)
            {
                if (doc.DocumentElement == null)
                    yield break;
                if (doc.DocumentElement.Name == name)
                {
                    yield return doc.DocumentElement;
                    yield break;
                }
                parent = doc.DocumentElement;
            }
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                    yield return child;
            }
        }

        internal static string Attribute(XmlNode node, string name)
        {
            if (node == null || name == null)
                return null;
            if (node is XmlDocument)
                node = ((XmlDocument)node).DocumentElement;
            return node?.Attributes?[name]?.Value;
        }

        /// <summary>The last layer that has the attribute, or null.</summary>
        internal static XmlNode Winner(List<XmlNode> layers, string name)
        {
            if (layers == null)
                return null;
            for (int i = layers.Count - 1; i >= 0; i--)
            {
                if (Attribute(layers[i], name) != null)
                    return layers[i];
            }
            return null;
        }

        private static string CultureAttribute(XmlNode node, string name)
        {
            if (node == null)
                return null;
            CultureInfo culture = CultureInfo.CurrentUICulture;
            string value = null;
            if (!string.IsNullOrEmpty(culture.Name))
                value = Attribute(node, name + "_" + culture.Name);
            if (value == null && !string.IsNullOrEmpty(culture.TwoLetterISOLanguageName))
                value = Attribute(node, name + "_" + culture.TwoLetterISOLanguageName);
            return value ?? Attribute(node, name);
        }
    }

    /// <summary>The same helpers as extension methods.</summary>
    public static class XmlLibrary
    {
        public static XmlNode Node(this XmlNode parent, int index)
        {
            return XmlHelper.Node(parent, index);
        }

        public static XmlNode Node(this XmlNode parent, string name)
        {
            return XmlHelper.Node(parent, name);
        }

        public static XmlNodes Node(this List<XmlNode> layers, string name)
        {
            return XmlHelper.Node(layers, name);
        }

        /// <summary>The nodes of the list themselves (e.g. every CONNECTION of every layer), nulls skipped.</summary>
        public static IEnumerable<XmlNode> Enum(this List<XmlNode> nodes)
        {
            return nodes == null ? new List<XmlNode>() : nodes.Where(n => n != null).ToList();
        }

        /// <summary>The effective node: the last one, or null.</summary>
        public static XmlNode Select(this List<XmlNode> nodes)
        {
            return nodes == null ? null : nodes.LastOrDefault(n => n != null);
        }

        public static string Property(this XmlNode node, string name, string def)
        {
            return XmlHelper.Property(node, name, def);
        }

        public static int Property(this XmlNode node, string name, int def)
        {
            return XmlHelper.Property(node, name, def);
        }

        public static long Property(this XmlNode node, string name, long def)
        {
            return XmlHelper.Property(node, name, def);
        }

        public static bool Property(this XmlNode node, string name, bool def)
        {
            return XmlHelper.Property(node, name, def);
        }

        public static bool Property(this List<XmlNode> layers, string name, bool def)
        {
            return XmlHelper.Property(XmlHelper.Winner(layers, name), name, def);
        }
    }

    public static class XMLComparer
    {
        /// <summary>Same element names, attribute sets, trimmed text and child elements, ignoring the order of attributes and children.</summary>
        public static bool NodesAreEqualNoOrder(XmlNode a, XmlNode b)
        {
            a = Root(a);
            b = Root(b);
            if (a == null || b == null)
                return a == null && b == null;
            return Canonical(a) == Canonical(b);
        }

        private static XmlNode Root(XmlNode node)
        {
            if (node is XmlDocument)
                return ((XmlDocument)node).DocumentElement;
            if (node is XmlDeclaration)
                return node.OwnerDocument?.DocumentElement;
            return node;
        }

        private static string Canonical(XmlNode node)
        {
            if (node.NodeType != XmlNodeType.Element)
                return Item(node.NodeType.ToString()) + Item(node.Value ?? "");
            StringBuilder text = new StringBuilder();
            List<string> children = new List<string>();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element)
                    children.Add(Canonical(child));
                else if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    text.Append(child.Value);
            }
            List<string> attributes = new List<string>();
            foreach (XmlAttribute attribute in node.Attributes)
                attributes.Add(Item(attribute.Name) + Item(attribute.Value));
            attributes.Sort(StringComparer.Ordinal);
            children.Sort(StringComparer.Ordinal);
            StringBuilder result = new StringBuilder();
            result.Append(Item(node.Name)).Append(Item(text.ToString().Trim()));
            result.Append(attributes.Count).Append('[');
            foreach (string attribute in attributes)
                result.Append(attribute);
            result.Append(']').Append(children.Count).Append('(');
            foreach (string child in children)
                result.Append(Item(child));
            return result.Append(')').ToString();
        }

        private static string Item(string s)
        {
            return s.Length.ToString(CultureInfo.InvariantCulture) + ":" + s;
        }
    }
}
