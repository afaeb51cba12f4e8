using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CALBEREL.Atlas.VDir.LDAP.Rfc2251
{
	/// <summary>
	/// LDAP search filter, parsed from its string form (RFC 4515): and, or, not, equality, substrings,
	/// presence, greater or equal, less or equal and approximate match. A malformed string throws a
	/// FormatException.
	/// </summary>
	public class RfcFilter
	{
		private static readonly string[] s_itemOperations = { "~=", ">=", "<=", "=" };

		private RfcFilter()
		{
		}

		public RfcFilter(string a_filter)
		{
			int pos = 0;
			RfcFilter parsed = parse(a_filter ?? "", ref pos);
			if (pos != a_filter.Length)
			{
				throw new FormatException("Filter has trailing characters: " + a_filter);
			}
			Operation = parsed.Operation;
			Attribute = parsed.Attribute;
			Value = parsed.Value;
			Parts = parsed.Parts;
			Children = parsed.Children;
		}

		#region Properties
		/// <summary>"&amp;", "|", "!", "=", "~=", ">=" or "&lt;=".</summary>
		public string Operation { get; private set; }

		public string Attribute { get; private set; }

		/// <summary>The unescaped value of a comparison.</summary>
		public string Value { get; private set; }

		/// <summary>Of a substring or presence match: the unescaped parts between the stars.</summary>
		public string[] Parts { get; private set; }

		public List<RfcFilter> Children { get; private set; } = new List<RfcFilter>();
		#endregion

		#region Parser
		private static RfcFilter parse(string a_filter, ref int a_pos)
		{
			expect(a_filter, a_pos++, '(');
			var result = new RfcFilter();
			char first = a_pos < a_filter.Length ? a_filter[a_pos] : ')';
			if (first == '&' || first == '|' || first == '!')
			{
				result.Operation = first.ToString();
				a_pos++;
				while (a_pos < a_filter.Length && a_filter[a_pos] == '(')
				{
					result.Children.Add(parse(a_filter, ref a_pos));
				}
				if (result.Children.Count == 0 || (first == '!' && result.Children.Count != 1))
				{
					throw new FormatException("Wrong number of filters after '" + first + "' at " + a_pos);
				}
			}
			else
			{
				int end = a_filter.IndexOf(')', a_pos);
				if (end < 0)
				{
					throw new FormatException("Missing ')' in " + a_filter);
				}
				string item = a_filter.Substring(a_pos, end - a_pos);
				int opPos = item.IndexOf('=');
				if (opPos < 1)
				{
					throw new FormatException("Malformed filter item: " + item);
				}
				string operation = s_itemOperations.First(a_op => opPos >= a_op.Length - 1 && item.Substring(opPos - a_op.Length + 1, a_op.Length) == a_op);
				result.Operation = operation;
				result.Attribute = item.Substring(0, opPos - operation.Length + 1);
				string value = item.Substring(opPos + 1);
				if (result.Attribute.Length == 0 || result.Attribute.IndexOfAny(new[] { '(', '*', '\\', ' ' }) >= 0 || value.IndexOf('(') >= 0)
				{
					throw new FormatException("Malformed filter item: " + item);
				}
				if (operation == "=" && value.Contains("*"))
				{
					result.Parts = value.Split('*').Select(unescape).ToArray();
				}
				else
				{
					result.Value = unescape(value);
				}
				a_pos = end;
			}
			expect(a_filter, a_pos++, ')');
			return result;
		}

		private static void expect(string a_filter, int a_pos, char a_char)
		{
			if (a_pos >= a_filter.Length || a_filter[a_pos] != a_char)
			{
				throw new FormatException("'" + a_char + "' expected at " + a_pos + " in " + a_filter);
			}
		}

		/// <summary>
		/// Replaces each "\XX" by the byte it stands for; the bytes are read as UTF-8.
		/// </summary>
		private static string unescape(string a_value)
		{
			var bytes = new List<byte>();
			for (int i = 0; i < a_value.Length; i++)
			{
				if (a_value[i] == '\\')
				{
					if (i + 2 >= a_value.Length || !Uri.IsHexDigit(a_value[i + 1]) || !Uri.IsHexDigit(a_value[i + 2]))
					{
						throw new FormatException("Malformed escape in " + a_value);
					}
					bytes.Add(Convert.ToByte(a_value.Substring(i + 1, 2), 16));
					i += 2;
				}
				else
				{
					// A surrogate pair is encoded as one character.
					int length = char.IsSurrogatePair(a_value, i) ? 2 : 1;
					bytes.AddRange(Encoding.UTF8.GetBytes(a_value.Substring(i, length)));
					i += length - 1;
				}
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}

		private static string escape(string a_value)
		{
			var result = new StringBuilder();
			foreach (char c in a_value)
			{
				result.Append("*()\\\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString());
			}
			return result.ToString();
		}
		#endregion

		/// <summary>
		/// The filter in its string form, values escaped.
		/// </summary>
		public string filterToString()
		{
			if (Attribute == null)
			{
				return "(" + Operation + string.Concat(Children.Select(a_child => a_child.filterToString())) + ")";
			}
			string value = Parts != null ? string.Join("*", Parts.Select(escape)) : escape(Value);
			return "(" + Attribute + Operation + value + ")";
		}

		/// <summary>
		/// Whether the values of an object match the filter. The comparisons ignore case; an attribute
		/// without values matches no item.
		/// </summary>
		/// <param name="a_values">The values of an attribute, or null when there are none.</param>
		public bool Matches(Func<string, IEnumerable<string>> a_values)
		{
			switch (Operation)
			{
				case "&":
					return Children.All(a_child => a_child.Matches(a_values));
				case "|":
					return Children.Any(a_child => a_child.Matches(a_values));
				case "!":
					return !Children[0].Matches(a_values);
			}
			return (a_values(Attribute) ?? Enumerable.Empty<string>()).Any(matchesValue);
		}

		private bool matchesValue(string a_value)
		{
			const StringComparison ignoreCase = StringComparison.OrdinalIgnoreCase;
			if (Parts != null)
			{
				if (!a_value.StartsWith(Parts[0], ignoreCase))
				{
					return false;
				}
				int pos = Parts[0].Length;
				for (int i = 1; i < Parts.Length - 1; i++)
				{
					int found = a_value.IndexOf(Parts[i], pos, ignoreCase);
					if (found < 0)
					{
						return false;
					}
					pos = found + Parts[i].Length;
				}
				string last = Parts[Parts.Length - 1];
				return a_value.Length - pos >= last.Length && a_value.EndsWith(last, ignoreCase);
			}
			int compared = string.Compare(a_value, Value, ignoreCase);
			return Operation == ">=" ? compared >= 0 : Operation == "<=" ? compared <= 0 : compared == 0;
		}
	}
}
