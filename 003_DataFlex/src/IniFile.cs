using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataFlex
{
	/// <summary>
	/// Reads and writes a Windows INI file in managed code. Section and key names are
	/// case-insensitive; a missing file, section or key reads as "".
	/// </summary>
	public class IniFile
	{
		/// <summary>
		/// Path of the INI file. It does not need to exist until the first Write creates it.
		/// </summary>
		private readonly string path;

		public IniFile(string path)
		{
			this.path = path;
		}

		private List<string> ReadLines()
		{
			return File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
		}

		private static string SectionName(string line)
		{
			var text = line.Trim();
			// Gives null for any line that is not a header. "[ Main ]" gives "Main", and "[]"
			// gives "".
			return (text.StartsWith("[") && text.EndsWith("]")) ? text.Substring(1, text.Length - 2).Trim() : null;
		}

		private static string KeyName(string line)
		{
			var text = line.Trim();
			var equals = text.IndexOf('=');
			// Gives null for comment lines starting with ';' and for lines with no key before the
			// first '='.
			return (equals > 0 && !text.StartsWith(";")) ? text.Substring(0, equals).Trim() : null;
		}

		private static bool SameName(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		// Index of the section's header line, or -1; end is the index after its last line.
		private static int FindSection(List<string> lines, string section, out int end)
		{
			// Only the first matching header counts, so keys under a repeated section header are
			// never read.
			var start = lines.FindIndex(l => SameName(SectionName(l), section));
			end = start + 1;
			// Blank and comment lines belong to the section. For ["[A]", "x=1", "[B]"] and section
			// A, start is 0 and end is 2.
			while (start >= 0 && end < lines.Count && SectionName(lines[end]) == null) { end++; }
			return start;
		}

		private static int FindKey(List<string> lines, string key, string section)
		{
			var start = FindSection(lines, section, out int end);
			for (int i = start + 1; start >= 0 && i < end; i++)
			{
				if (SameName(KeyName(lines[i]), key)) { return i; }
			}
			return -1;
		}

		public string Read(string key, string section)
		{
			var lines = ReadLines();
			var i = FindKey(lines, key, section);
			// The value is everything after the first '=', trimmed, so "a = b=c" reads as "b=c".
			return (i < 0) ? "" : lines[i].Substring(lines[i].IndexOf('=') + 1).Trim();
		}

		public string[] ReadSections()
		{
			return ReadLines().Select(SectionName).Where(s => s != null).ToArray();
		}

		public string[] GetKeys(string section)
		{
			var lines = ReadLines();
			var start = FindSection(lines, section, out int end);
			if (start < 0) { return new string[0]; }
			return lines.Skip(start + 1).Take(end - start - 1).Select(KeyName).Where(k => k != null).ToArray();
		}

		public void Write(string key, string value, string section)
		{
			var lines = ReadLines();
			var i = FindKey(lines, key, section);
			if (i >= 0)
			{
				// The line is rewritten as key=value with no spaces, and with the key in the case
				// the caller passes.
				lines[i] = key + "=" + value;
			}
			else if (FindSection(lines, section, out int end) >= 0)
			{
				// Inserting at end puts the key after any trailing blank or comment lines, just
				// before the next header.
				lines.Insert(end, key + "=" + value);
			}
			else
			{
				lines.Add("[" + section + "]");
				lines.Add(key + "=" + value);
			}
			File.WriteAllLines(path, lines);
		}

		public void DeleteKey(string key, string section)
		{
			var lines = ReadLines();
			var i = FindKey(lines, key, section);
			// Nothing is written when the key is absent, so a missing file stays missing.
			if (i < 0) { return; }
			lines.RemoveAt(i);
			File.WriteAllLines(path, lines);
		}
	}
}
