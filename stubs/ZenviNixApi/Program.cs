// Stand-in for the ZenviNix Web API v1 server: divisions, buildings, creditors and document categories from
// data.json, queried with OData $filter, $orderby and $top, and document uploads stored in the Documents folder.
using System.Text.Json;
using System.Xml.Linq;

using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OData;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddOData(options => options.Filter().OrderBy().SetMaxTop(null).SetCaseInsensitive(true));
var app = builder.Build();

var api_key = app.Configuration["ApiKey"];
var documents_folder = Directory.CreateDirectory(app.Configuration["Documents"] ?? "documents").FullName;
var last_document_id = Directory.GetDirectories(documents_folder).Length;
var data = JsonSerializer.Deserialize<ZenviNixData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), JsonSerializerOptions.Web);

app.Use(async (context, next) =>
{
	if (context.Request.Headers["X-Api-Key"] != api_key)
	{
		context.Response.StatusCode = StatusCodes.Status401Unauthorized;
		await context.Response.WriteAsync("The API key is not valid.");
		return;
	}
	await next();
});

app.MapGet("api/v1/divisions", () => Answer(data.Divisions));
app.MapGet("api/v1/buildings", (ODataQueryOptions<BuildingSummary> options) => Query(options, data.Buildings));
app.MapGet("api/v1/masterchart/creditors", (ODataQueryOptions<Creditor> options) => Query(options, data.Creditors));
app.MapGet("api/v1/documents/categories", (ODataQueryOptions<DocumentCategory> options) => Query(options, data.DocumentCategories));

app.MapPost("api/v1/documents/file", async (HttpRequest request, bool validateOnly) =>
{
	var form = await request.ReadFormAsync();
	var file = form.Files["file"];
	var properties = form["properties"].ToString();

	var division_id = XDocument.Parse(properties).Descendants().FirstOrDefault(element => element.Name.LocalName == "DivisionId")?.Value;
	if (!data.Divisions.Any(division => division.Id.ToString() == division_id))
	{
		return Results.Text($"DivisionId '{division_id}' is missing or names no division.", statusCode: StatusCodes.Status400BadRequest);
	}
	if (validateOnly)
	{
		return Results.Ok(new { id = 0 });
	}

	var id = Interlocked.Increment(ref last_document_id);
	var folder = Directory.CreateDirectory(Path.Combine(documents_folder, id.ToString())).FullName;
	using (var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
	{
		await file.CopyToAsync(stream);
	}
	await File.WriteAllTextAsync(Path.Combine(folder, "properties.xml"), properties);
	Console.WriteLine($"Stored document {id}: {file.FileName} in {folder}");

	return Results.Ok(new { id });
});

app.Run();

static IResult Answer<T>(List<T> items) => Results.Ok(new { count = items.Count, data = items });

static IResult Query<T>(ODataQueryOptions<T> options, List<T> items)
{
	try
	{
		return Answer(((IQueryable<T>)options.ApplyTo(items.AsQueryable())).ToList());
	}
	catch (ODataException ex)
	{
		return Results.Text(ex.Message, statusCode: StatusCodes.Status400BadRequest);
	}
}

record Division(int Id, string Name);

record BuildingSummary(int Id, int DivisionId, string Number, string Name);

record Creditor(int Id, string AccountCode, string Name, string AustralianBusinessNumber);

record DocumentCategory(int DivisionId, string Category);

record ZenviNixData(List<Division> Divisions, List<BuildingSummary> Buildings, List<Creditor> Creditors, List<DocumentCategory> DocumentCategories);
