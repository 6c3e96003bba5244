using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using UnityEngine;

namespace OBTANEX.Lib
{
	/// <summary>
	/// The game's data table, read from XML: an element with child elements is a nested Hash keyed
	/// by the child names; text lines "key=value" are string entries (trimmed, split at the first
	/// '='); an element of plain lines without '=' is a string[] of those lines. Keys ignore case.
	/// </summary>
	public class Hash : Hashtable
	{
		public Hash() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		private Hash(bool ignoreCase) : base(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal)
		{
		}

		public object get(string key)
		{
			return this[key];
		}

		/// <summary>
		/// The content of the root element named delim of a text resource, or null when the
		/// resource is missing. Each call parses anew, so callers may Clear() what they get.
		/// </summary>
		public static Hash loadHashResource(string path, bool ignoreCase = true, string delim = "data", bool cache = true)
		{
			TextAsset text = Resources.Load(path) as TextAsset;
			if (text == null)
			{
				return null;
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(trimString(text.text, false));
			XmlElement root = doc.DocumentElement;
			if (root.Name != delim)
			{
				root = root.SelectSingleNode("//" + delim) as XmlElement;
				if (root == null)
				{
					return null;
				}
			}
			return _ReadElement(root, ignoreCase) as Hash;
		}

		/// <summary>A Hash with one entry, the root element under its own name.</summary>
		public static Hash xmlToHash(XmlDocument doc, string root = "data")
		{
			Hash h = new Hash();
			XmlElement e = doc.DocumentElement;
			if (e.Name != root)
			{
				e = doc.SelectSingleNode("//" + root) as XmlElement;
			}
			if (e != null)
			{
				h[e.Name] = _ReadElement(e, true);
			}
			return h;
		}

		/// <summary>The text without the byte order mark and surrounding white space; with
		/// removeLineBreaks also without line breaks.</summary>
		public static string trimString(string xmlText, bool removeLineBreaks)
		{
			string s = xmlText.Trim().TrimStart('\uFEFF');
			if (removeLineBreaks)
			{
				s = s.Replace("\r", string.Empty).Replace("\n", string.Empty);
			}
			return s;
		}

		/// <summary>The Hash written back in the format it is read from.</summary>
		public static string hashToXMLString(Hash h)
		{
			if (h == null)
			{
				return "null";
			}
			StringBuilder sb = new StringBuilder();
			foreach (DictionaryEntry e in h)
			{
				if (e.Value is Hash)
				{
					sb.Append("<" + e.Key + ">\n" + hashToXMLString((Hash)e.Value) + "</" + e.Key + ">\n");
				}
				else if (e.Value is string[])
				{
					sb.Append("<" + e.Key + ">\n" + string.Join("\n", (string[])e.Value) + "\n</" + e.Key + ">\n");
				}
				else
				{
					sb.Append(e.Key + "=" + e.Value + "\n");
				}
			}
			return sb.ToString();
		}

		private static object _ReadElement(XmlElement e, bool ignoreCase)
		{
			Hash h = new Hash(ignoreCase);
			StringBuilder text = new StringBuilder();
			bool hasChild = false;
			foreach (XmlNode n in e.ChildNodes)
			{
				if (n is XmlElement)
				{
					hasChild = true;
					h[n.Name] = _ReadElement((XmlElement)n, ignoreCase);
				}
				else if (n is XmlText || n is XmlCDataSection)
				{
					text.Append(n.Value).Append('\n');
				}
			}
			string[] lines = text.ToString().Replace("\r", string.Empty).Split('\n');
			bool hasPair = false;
			List<string> plain = new List<string>();
			foreach (string l in lines)
			{
				string line = l.Trim();
				if (line.Length == 0)
				{
					continue;
				}
				int eq = line.IndexOf('=');
				if (eq < 0)
				{
					plain.Add(line);
					continue;
				}
				hasPair = true;
				h[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
			}
			if (!hasChild && !hasPair && plain.Count > 0)
			{
				return plain.ToArray();
			}
			return h;
		}
	}
}
