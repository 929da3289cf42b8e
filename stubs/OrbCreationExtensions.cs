// Stand-in for the OrbCreationExtensions library: a tolerant XML/HTML importer to Hashtables, and Hashtable/string helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace OrbCreationExtensions
{
    // An element becomes a Hashtable of its attributes; its text is stored under its own tag name;
    // a child element is stored under its tag name (a Hashtable, or an ArrayList when repeated).
    // Entities are kept as written. <style>, <script> and <tw-passagedata> content is raw text.
    public static class SimpleXmlImporter
    {
        static readonly string[] rawTextTags = { "style", "script", "tw-passagedata" };
        static readonly string[] voidTags = { "meta", "link", "br", "hr", "img", "input", "base", "col", "area", "wbr", "source" };

        class Node
        {
            public string name;
            public Hashtable table = new Hashtable();
            public StringBuilder text = new StringBuilder();
            public bool hasChildren;
        }

        public static Hashtable Import(string xml)
        {
            Node root = new Node { name = "" };
            List<Node> stack = new List<Node> { root };
            int pos = 0, len = xml == null ? 0 : xml.Length;
            while (pos < len)
            {
                int lt = xml.IndexOf('<', pos);
                if (lt < 0) lt = len;
                stack[stack.Count - 1].text.Append(xml, pos, lt - pos);
                if (lt >= len) break;
                pos = lt;

                if (string.CompareOrdinal(xml, pos, "<!--", 0, 4) == 0)
                {
                    int end = xml.IndexOf("-->", pos + 4, StringComparison.Ordinal);
                    pos = end < 0 ? len : end + 3;
                }
                else if (pos + 1 < len && (xml[pos + 1] == '!' || xml[pos + 1] == '?'))
                {
                    int end = xml.IndexOf('>', pos);
                    pos = end < 0 ? len : end + 1;
                }
                else if (pos + 1 < len && xml[pos + 1] == '/')
                {
                    int end = xml.IndexOf('>', pos);
                    if (end < 0) end = len;
                    string name = xml.Substring(pos + 2, end - pos - 2).Trim();
                    pos = Math.Min(len, end + 1);
                    int at = stack.FindLastIndex(n => string.Equals(n.name, name, StringComparison.OrdinalIgnoreCase));
                    if (at > 0)
                        while (stack.Count > at) Close(stack);
                }
                else if (string.CompareOrdinal(xml, pos, "<<", 0, 2) == 0)
                {
                    stack[stack.Count - 1].text.Append("<<");
                    pos += 2;
                }
                else if (pos + 1 < len && (char.IsLetter(xml[pos + 1]) || xml[pos + 1] == '_'))
                {
                    pos = ReadStartTag(xml, pos + 1, stack);
                }
                else
                {
                    stack[stack.Count - 1].text.Append('<');
                    pos++;
                }
            }
            while (stack.Count > 1) Close(stack);
            return root.table;
        }

        // Reads "name attr=.. ...>" after the '<'; returns the position after the tag (and after raw content).
        static int ReadStartTag(string xml, int pos, List<Node> stack)
        {
            int len = xml.Length;
            Node node = new Node();
            int start = pos;
            while (pos < len && !char.IsWhiteSpace(xml[pos]) && xml[pos] != '>' && xml[pos] != '/') pos++;
            node.name = xml.Substring(start, pos - start);
            bool selfClosing = false;
            while (pos < len)
            {
                char c = xml[pos];
                if (c == '>') { pos++; break; }
                if (c == '/') { selfClosing = true; pos++; continue; }
                if (char.IsWhiteSpace(c)) { pos++; continue; }
                selfClosing = false;
                start = pos;
                while (pos < len && !char.IsWhiteSpace(xml[pos]) && xml[pos] != '=' && xml[pos] != '>' && xml[pos] != '/') pos++;
                string attr = xml.Substring(start, pos - start);
                while (pos < len && char.IsWhiteSpace(xml[pos])) pos++;
                string value = "";
                if (pos < len && xml[pos] == '=')
                {
                    pos++;
                    while (pos < len && char.IsWhiteSpace(xml[pos])) pos++;
                    if (pos < len && (xml[pos] == '"' || xml[pos] == '\''))
                    {
                        int end = xml.IndexOf(xml[pos], pos + 1);
                        if (end < 0) end = len;
                        value = xml.Substring(pos + 1, end - pos - 1);
                        pos = Math.Min(len, end + 1);
                    }
                    else
                    {
                        start = pos;
                        while (pos < len && !char.IsWhiteSpace(xml[pos]) && xml[pos] != '>') pos++;
                        value = xml.Substring(start, pos - start);
                    }
                }
                if (attr.Length > 0) node.table[attr] = value;
            }

            stack.Add(node);
            string lower = node.name.ToLowerInvariant();
            if (selfClosing || Array.IndexOf(voidTags, lower) >= 0)
            {
                Close(stack);
            }
            else if (Array.IndexOf(rawTextTags, lower) >= 0)
            {
                int end = xml.IndexOf("</" + node.name, pos, StringComparison.OrdinalIgnoreCase);
                if (end < 0) end = len;
                node.text.Append(xml, pos, end - pos);
                int close = end < len ? xml.IndexOf('>', end) : -1;
                pos = close < 0 ? len : close + 1;
                Close(stack);
            }
            return pos;
        }

        static void Close(List<Node> stack)
        {
            Node node = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            string text = node.text.ToString();
            if (!node.hasChildren) node.table[node.name] = text;
            else if (text.Trim().Length > 0 && !node.table.ContainsKey(node.name)) node.table[node.name] = text.Trim();

            Node parent = stack[stack.Count - 1];
            parent.hasChildren = true;
            object existing = parent.table[node.name];
            if (existing is ArrayList) ((ArrayList)existing).Add(node.table);
            else if (existing is Hashtable) parent.table[node.name] = new ArrayList { existing, node.table };
            else parent.table[node.name] = node.table;
        }
    }

    public static class HashtableExtensions
    {
        public static object GetValue(this Hashtable table, object key)
        {
            return key == null ? null : table[key];
        }

        public static string GetString(this Hashtable table, object key)
        {
            return table.GetString(key, null);
        }

        public static string GetString(this Hashtable table, object key, string defaultValue)
        {
            object v = table.GetValue(key);
            return v == null ? defaultValue : Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        public static int GetInt(this Hashtable table, object key)
        {
            return table.GetInt(key, 0);
        }

        // Ints as stored, numbers and numeric strings converted; anything else gives the default.
        public static int GetInt(this Hashtable table, object key, int defaultValue)
        {
            object v = table.GetValue(key);
            if (v is int) return (int)v;
            if (v is bool) return (bool)v ? 1 : 0;
            if (v is string)
            {
                int i;
                double d;
                string s = ((string)v).Trim();
                if (int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (int)d;
                return defaultValue;
            }
            if (v is IConvertible)
            {
                try { return Convert.ToInt32(v, CultureInfo.InvariantCulture); } catch (Exception) { }
            }
            return defaultValue;
        }

        // Bools as stored, "true"/"false" and numbers converted (non-zero is true); anything else gives false.
        public static bool GetBool(this Hashtable table, object key)
        {
            object v = table.GetValue(key);
            if (v is bool) return (bool)v;
            if (v is string)
            {
                bool b;
                double d;
                string s = ((string)v).Trim();
                if (bool.TryParse(s, out b)) return b;
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return d != 0;
                return false;
            }
            if (v is IConvertible)
            {
                try { return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0; } catch (Exception) { }
            }
            return false;
        }

        // A stored ArrayList gives its first Hashtable.
        public static Hashtable GetHashtable(this Hashtable table, object key)
        {
            object v = table.GetValue(key);
            if (v is Hashtable) return (Hashtable)v;
            if (v is ArrayList && ((ArrayList)v).Count > 0 && ((ArrayList)v)[0] is Hashtable) return (Hashtable)((ArrayList)v)[0];
            return null;
        }

        // A single stored Hashtable gives a one-element ArrayList.
        public static ArrayList GetArrayList(this Hashtable table, object key)
        {
            object v = table.GetValue(key);
            if (v is ArrayList) return (ArrayList)v;
            if (v is Hashtable) return new ArrayList { v };
            return null;
        }
    }

    public static class StringExtensions
    {
        // Decodes XML/HTML entities (&amp; &lt; &gt; &quot; &#39; and the rest).
        public static string XmlDecode(this string text)
        {
            return System.Net.WebUtility.HtmlDecode(text);
        }
    }
}
