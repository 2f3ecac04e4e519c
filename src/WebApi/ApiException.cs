using System;

namespace PriraTor.Connectors.ZenviNix.WebApi
{
	// A non-success answer of the ZenviNix Web API, with the server's message.
	public class ApiException : Exception
	{
		public ApiException(string message) : base(message)
		{
		}
	}
}
