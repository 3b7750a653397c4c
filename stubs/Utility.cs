// Plain stand-in for the CAO provider SDK's utilities that src/ calls: the option string parser
// and the conversion of decimals to COM currency.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ORiN2.CAO.Provider.Utility
{
	/// <summary>
	/// Reads an option string of "key=value" pairs separated by commas; keys ignore case.
	/// </summary>
	public class OptionStringParser
	{
		private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public OptionStringParser(string option)
		{
			foreach (string pair in (option ?? string.Empty).Split(','))
			{
				int separator = pair.IndexOf('=');
				if (separator > 0)
				{
					_options[pair.Substring(0, separator).Trim()] = pair.Substring(separator + 1).Trim();
				}
			}
		}

		public bool ContainsKey(string key)
		{
			return _options.ContainsKey(key);
		}

		public string this[string key]
		{
			get { return _options[key]; }
		}
	}

	public static class ManagedCaoProvUtility
	{
		/// <summary>
		/// A decimal becomes a COM currency value; anything else comes back as it was.
		/// </summary>
		public static object ConvertDecimalToCy(object value)
		{
			return value is decimal ? new CurrencyWrapper((decimal)value) : value;
		}
	}
}
