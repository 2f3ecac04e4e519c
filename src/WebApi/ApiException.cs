using System;
using System.Net;

namespace PriraTor.Connectors.ZenviNix.WebApi
{
	// A non-success answer of the ZenviNix Web API, with the server's message.
	public class ApiException : Exception
	{
		public ApiException(HttpStatusCode status_code, string message) : base(message)
		{
			StatusCode = status_code;
		}

		public HttpStatusCode StatusCode { get; }
	}
}
