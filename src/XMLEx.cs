/*
 * Wraps a loaded command document and its namespace manager, so every lookup is an XPath with the
 * same prefixes. The typed readers build on Text, so a missing node becomes an XmlException before
 * any parsing.
 */
using System;
using System.Xml;

namespace CCCWrap
{
    /// <summary>
    /// Reads values from the command document; a missing node or a bad value throws XmlException.
    /// </summary>
    public class XMLEx
    {
        private readonly XmlDocument d;
        private readonly XmlNamespaceManager n;

        public XMLEx(XmlDocument d, XmlNamespaceManager n)
        {
            this.d = d;
            this.n = n;
        }

        public XmlNamespaceManager NS()
        {
            return n;
        }

        /// <summary>True when the node exists.</summary>
        public bool Bool(string path)
        {
            // Only presence counts, so an empty element such as <selected /> reads true.
            return d.SelectSingleNode(path, n) != null;
        }

        public string Text(string path)
        {
            XmlNode node = d.SelectSingleNode(path, n);
            if (node == null) throw new XmlException("Missing " + path);
            return node.InnerText;
        }

        public int Int(string path)
        {
            int value;
            if (!Int32.TryParse(Text(path), out value)) throw new XmlException("Not a number: " + path);
            return value;
        }

        public int RangeInt(string path, int min, int max)
        {
            int value = Int(path);
            // Both bounds are inclusive.
            if (value < min || value > max) throw new XmlException("Out of range: " + path);
            return value;
        }

        /// <summary>The index of the node's text in codes.</summary>
        public int Code(string path, string[] codes)
        {
            // The match is exact and case-sensitive: with codes {"off", "on"}, the text on gives
            // 1.
            int i = Array.IndexOf(codes, Text(path));
            if (i < 0) throw new XmlException("Unknown value: " + path);
            return i;
        }

        public XmlNodeList List(string path)
        {
            // Unlike Text this doesn't throw, and no match gives an empty list.
            return d.SelectNodes(path, n);
        }
    }
}
