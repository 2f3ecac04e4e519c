// Stand-in for the PriraTor connector host's SDK: the logging and string conversion members that the connector calls.
using System;

namespace PriraTor.Connectors
{
	public enum LogLevel
	{
		Debug,
		Error,
		Exception
	}
}

namespace PriraTor.Connectors.Sdk.Core
{
	public interface ILogger
	{
		void LogDebugMessage(LogLevel level, string message);

		void LogException(LogLevel level, Exception exception, bool log_stack_trace);
	}
}

namespace PriraTor.Connectors.Sdk.Common
{
	public static class StringConverter
	{
		public static int ConvertToInteger(string value) => int.Parse(value, System.Globalization.CultureInfo.InvariantCulture);

		public static DateTime ConvertToDate(string value) => DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);

		public static decimal ConvertToDecimal(string value) => decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);

		public static bool ConvertToBoolean(string value) => bool.Parse(value);
	}
}
