/*
 * Builds JSON text from data-contract objects by reflection, and wraps nullable values so that a
 * field can be sent as an explicit null. Serialize collects the public properties marked
 * DataMember, skips those whose value is null, and writes each kept one as "name":value using the
 * DataMember's Name. ConvertString turns each value into JSON, recursing into lists and nested
 * JsonData. A ResetableValue is unwrapped to its inner value, and when its IsReset flag is set, a
 * missing value is written as null instead of being left out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CaoProv.Redmine.Issues
{
	[AttributeUsage(AttributeTargets.Property)]
	class OutputNullAttribute : Attribute
	{
	}
	[DataContract]
	class JsonData
	{
		#region Response

		#region  圧縮しない
		private List<System.Reflection.PropertyInfo> GetProps()
		{
			// GetType() returns the runtime type, so a derived class's public properties are
			// found, and the attribute lookup includes inherited DataMember attributes.
			var props = GetType().GetProperties();

			var members = new List<System.Reflection.PropertyInfo>();
			foreach (var prop in props)
			{
				var member = prop.GetCustomAttributes(typeof(DataMemberAttribute), true) as DataMemberAttribute[];
				if (member != null && member.Length > 0)
				{
					members.Add(prop);
				}
			}
			return members;
		}
		#endregion
		private string ConvertString(object val)
		{
			StringBuilder builder = new StringBuilder();
			// Lists are checked before JsonData, and a string never matches the IList branch, so
			// each value type reaches exactly one branch.
			if (val == null)
			{
				builder.Append("null");
			}
			else if (val is System.Collections.IList)
			{
				builder.Append("[");
				List<string> list = new List<string>();
				foreach (object o in (System.Collections.IList)val)
				{
					list.Add(ConvertString(o));
				}
				builder.Append(String.Join(",", list));
				builder.Append("]");
			}
			else if (val is JsonData)
			{
				builder.Append(((JsonData)val).Serialize());
			}
			else if (val is bool)
			{
				builder.Append(((bool)val) ? "true" : "false");
			}
			else if (val is DateTime)
			{
				// Dates are written as date only, e.g. "2020-01-31", in the invariant culture,
				// so the time of day is dropped and the year is Gregorian.
				builder.Append(String.Format(System.Globalization.CultureInfo.InvariantCulture, "\"{0:yyyy-MM-dd}\"", val));
			}
			else if (val is string)
			{
				string str = (string)val;
				// Backslash is replaced first so that the backslashes added by the later
				// replacements are not doubled again; for example a"b\c becomes "a\"b\\c".
				string[][] replaces = {
				                      	new string[] { @"\", @"\\" }
				                      	, new string[] { "\t", @"\t" }
				                      	, new string[] { @"/", @"\/" }
				                      	, new string[] { "\"", "\\\"" }
				                      	, new string[] { "\n", @"\n" }
				                      	, new string[] { "\r", @"\r" }
				                      };
				foreach (var replace in replaces)
				{
					str = str.Replace(replace[0], replace[1]);
				}
				builder.Append(String.Format("\"{0}\"", str));
			}
			else
			{
				// Numbers use the invariant culture, so 1.5 is written as "1.5" whatever the
				// machine's decimal separator is.
				builder.Append(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture));
			}
			return builder.ToString();
		}
		public virtual string Serialize()
		{
			var members = new List<string>();
			foreach (var member in GetProps())
			{
				if (member == null)
				{
					continue;
				}
				var val = member.GetValue(this, null);
				var skipCheck = false;
				if (val is IResetableValue)
				{
					// IsReset lets a field with no value still be written: a ResetableValue<int>
					// with RawValue null and IsReset true gives "name":null, while the same value
					// with IsReset false is left out.
					skipCheck = ((IResetableValue)val).IsReset;
					val = ((IResetableValue)val).ObjectValue;
				}
				if (val == null && !skipCheck)
				{
					continue;
				}
				var att = member.GetCustomAttributes(typeof(DataMemberAttribute), true) as DataMemberAttribute[];
				if (att != null && att.Length > 0)
				{
					members.Add(String.Format("\"{0}\":{1}", att[0].Name, ConvertString(val)));
				}
			}
			var builder = new StringBuilder();
			builder.Append("{");
			builder.Append(String.Join(",", members));
			builder.Append("}");
			return builder.ToString();
		}
		#endregion
	}

	class ResetableValue<T> : JsonData, IResetableValue
		where T : struct
	{
		public T? RawValue { get; set; }
		public T Value
		{
			// Reading RawValue.Value throws InvalidOperationException when RawValue holds no
			// value, so check HasValue first.
			get { return RawValue.Value; }
			set { RawValue = value; }
		}
		public bool HasValue { get { return RawValue.HasValue; } }
		/// <summary>
		/// Lets a plain T or T? be assigned directly, as in ResetableValue&lt;int&gt; v = 5;
		/// IsReset starts out false.
		/// </summary>
		public static implicit operator ResetableValue<T>(T? val)
		{
			return new ResetableValue<T>()
			{
				RawValue = val,
			};
		}
		public bool IsReset { get; set; }

		#region IResetableValue メンバー

		object IResetableValue.ObjectValue
		{
			// Boxing a T? that has no value yields null, and boxing one that has a value yields
			// the boxed T, so Serialize sees either null or, for 5, the int 5, which it writes as
			// 5.
			get { return RawValue; }
		}

		#endregion
	}
}
