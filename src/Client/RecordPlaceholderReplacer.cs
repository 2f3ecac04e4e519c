using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PriraTor.Connectors.ZenviNix.Client
{
	// Formats a record: each {Property} in the format becomes the value of the record's property of that name.
	static class RecordPlaceholderReplacer
	{
		public static string Replace(string format, object record)
		{
			return Regex.Replace(format, @"\{(\w+)\}", match =>
			{
				// Only names matching \w+ are replaced, and the lookup is case-sensitive. An
				// unknown name such as {Phone} stays as written.
				var property = record.GetType().GetProperty(match.Groups[1].Value);
				// A null property value gives an empty string.
				return property == null ? match.Value : Convert.ToString(property.GetValue(record), CultureInfo.InvariantCulture);
			});
		}
	}
}
