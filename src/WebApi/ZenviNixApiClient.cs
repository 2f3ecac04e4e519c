/*
 * Calls the ZenviNix Web API over one HttpClient, set up with the service base address and an
 * X-Api-Key header on every request. Query methods build a relative path with optional OData
 * options and read the JSON answer into a QueryResult; the upload sends the file and an XML
 * properties part as multipart form data and reads back the new id. Every request goes through
 * Send, which logs it at debug level, disposes it once the answer is read, and turns a non-success
 * status into an ApiException. Dispose releases the HttpClient, after which no further calls can
 * be sent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using Newtonsoft.Json;

using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.ZenviNix.WebApi
{
	// Client of the ZenviNix Web API v1.
	public class ZenviNixApiClient : IDisposable
	{
		private readonly HttpClient _httpClient;

		private readonly ILogger _logger;

		public ZenviNixApiClient(Uri service_url, string api_key, ILogger logger)
		{
			_logger = logger;
			// The paths below are relative and have no leading slash, so they resolve under the
			// base address; a base address whose last path segment lacks a trailing slash has that
			// segment replaced.
			_httpClient = new HttpClient { BaseAddress = service_url };
			_httpClient.DefaultRequestHeaders.Add("X-Api-Key", api_key);
		}

		public Task<QueryResult<Division>> GetDivisions(CancellationToken cancellation_token = default)
		{
			return Query<Division>("api/v1/divisions", new ODataParams(), cancellation_token);
		}

		public Task<QueryResult<BuildingSummary>> QueryBuildings(QueryBuildingsParams query_params, CancellationToken cancellation_token = default)
		{
			return Query<BuildingSummary>("api/v1/buildings", query_params, cancellation_token);
		}

		public Task<QueryResult<Creditor>> QueryMasterChartCreditors(ODataParams query_params, CancellationToken cancellation_token = default)
		{
			return Query<Creditor>("api/v1/masterchart/creditors", query_params, cancellation_token);
		}

		public Task<QueryResult<DocumentCategory>> QueryDocumentCategories(ODataParams query_params, CancellationToken cancellation_token = default)
		{
			return Query<DocumentCategory>("api/v1/documents/categories", query_params, cancellation_token);
		}

		// Uploads the file with its properties and answers the new document's id.
		public async Task<int> AddDocumentFile(AddDocumentFileParams document_params, FileStream file_stream, DocumentPropertiesXml document_properties, CancellationToken cancellation_token = default)
		{
			// The properties are serialized into memory first so their bytes can be sent as a
			// single part.
			var properties_xml = new MemoryStream();
			new DataContractSerializer(typeof(DocumentPropertiesXml)).WriteObject(properties_xml, document_properties);

			using (var content = new MultipartFormDataContent())
			{
				// StreamContent takes the caller's file stream, and disposing the content, which
				// happens with the multipart content or the request, also disposes that stream, so
				// the caller cannot reuse it afterwards; only the file name, without its
				// directory, is sent.
				content.Add(new StreamContent(file_stream), "file", Path.GetFileName(file_stream.Name));
				content.Add(new ByteArrayContent(properties_xml.ToArray()), "properties");

				var uri = "api/v1/documents/file?validateOnly=" + (document_params.ValidateOnly ? "true" : "false");
				// The answer is read as a JSON object of name-to-integer pairs; an answer without
				// an id member makes the lookup throw KeyNotFoundException.
				var answer = await Send<Dictionary<string, int>>(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content }, cancellation_token).ConfigureAwait(false);
				return answer["id"];
			}
		}

		private Task<QueryResult<T>> Query<T>(string path, ODataParams query_params, CancellationToken cancellation_token)
		{
			// Empty options are dropped and values are escaped; for example, Top = 5 alone gives
			// api/v1/buildings?$top=5, and a bare ODataParams gives the path with no question
			// mark.
			var query = new Dictionary<string, string> { ["$filter"] = query_params.Filter, ["$orderby"] = query_params.OrderBy, ["$top"] = query_params.Top?.ToString() }
				.Where(option => !string.IsNullOrEmpty(option.Value))
				.Select(option => option.Key + "=" + Uri.EscapeDataString(option.Value));

			var uri = path + (query.Any() ? "?" + string.Join("&", query) : "");
			return Send<QueryResult<T>>(new HttpRequestMessage(HttpMethod.Get, uri), cancellation_token);
		}

		private async Task<T> Send<T>(HttpRequestMessage request, CancellationToken cancellation_token)
		{
			// Logged before sending, with the relative URI as it was set on the request.
			_logger.LogDebugMessage(LogLevel.Debug, $"{request.Method} {request.RequestUri}");

			using (request)
			using (var response = await _httpClient.SendAsync(request, cancellation_token).ConfigureAwait(false))
			{
				// The body is read before the status check so the server's text can become the
				// exception message; an empty body falls back to the code and reason, such as 404
				// Not Found.
				var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				if (!response.IsSuccessStatusCode)
				{
					throw new ApiException(string.IsNullOrEmpty(body) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : body);
				}
				return JsonConvert.DeserializeObject<T>(body);
			}
		}

		public void Dispose()
		{
			_httpClient.Dispose();
		}
	}
}
