using System;
using System.Collections.Generic;
using System.Linq;

namespace CALBEREL.Atlas.VDir.Adapter.Notes
{
	/// <summary>
	/// Reads the "Name=Value" arguments of the given names; their names ignore case, other arguments are passed over.
	/// </summary>
	public class NotesCommandLineParser
	{
		private readonly string[] m_names;
		private readonly Dictionary<string, Argument> m_arguments = new Dictionary<string, Argument>(StringComparer.OrdinalIgnoreCase);

		public NotesCommandLineParser(params string[] a_names)
		{
			m_names = a_names;
		}

		public void Match(string[] a_args)
		{
			foreach (string arg in a_args)
			{
				int separator = arg.IndexOf('=');
				if (separator > 0 && m_names.Contains(arg.Substring(0, separator), StringComparer.OrdinalIgnoreCase))
				{
					m_arguments[arg.Substring(0, separator)] = new Argument(arg.Substring(separator + 1));
				}
			}
		}

		/// <summary>The matched argument of that name, or null.</summary>
		public Argument this[string a_name]
		{
			get { return m_arguments.TryGetValue(a_name, out var argument) ? argument : null; }
		}

		public class Argument
		{
			public Argument(string a_value)
			{
				Value = a_value;
			}

			public string Value { get; }
		}
	}
}
