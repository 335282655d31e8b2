// Stand-in for the maker's web services, which can't be had here: it serves the textures of its
// data folder (a JSON file and an image each), the pages that the add-in's windows open, and the
// endpoints of the update, project and create-texture flows. A texture can be replaced or removed,
// as the maker would. http://localhost:5080 unless --urls says otherwise; --data names the folder.
//   dotnet run --project stubs/VdsServer -- [--urls http://127.0.0.1:5080] [--data folder]
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:5080");
var app = builder.Build();
var data = Directory.CreateDirectory(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "textures")).FullName;
var pages = Path.Combine(AppContext.BaseDirectory, "pages");

string TextureFile(Guid id) => Path.Combine(data, id + ".json");

JsonObject ReadTexture(Guid id) => File.Exists(TextureFile(id)) ? JsonNode.Parse(File.ReadAllText(TextureFile(id))).AsObject() : null;

app.MapGet("/api/textures/{id:guid}", (Guid id, HttpRequest request) =>
{
    var texture = ReadTexture(id);
    if (texture == null) return Results.NotFound();
    texture["Id"] = id;
    texture["ImageUrl"] = $"{request.Scheme}://{request.Host}/api/textures/{id}/image";
    return Results.Text(texture.ToJsonString(), "application/json");
});

app.MapGet("/api/textures/{id:guid}/image", (Guid id) =>
    File.Exists(Path.Combine(data, id + ".png")) ? Results.File(Path.Combine(data, id + ".png"), "image/png") : Results.NotFound());

// A texture is stored with the next version, and with its image (base64 in "Image"), else a blank one.
int SaveTexture(Guid id, JsonObject texture)
{
    texture["Version"] = (ReadTexture(id)?["Version"]?.GetValue<int>() ?? 0) + 1;
    var image = texture["Image"]?.GetValue<string>() ?? Convert.ToBase64String(File.ReadAllBytes(Path.Combine(pages, "blank.png")));
    File.WriteAllBytes(Path.Combine(data, id + ".png"), Convert.FromBase64String(image));
    texture.Remove("Image");
    File.WriteAllText(TextureFile(id), texture.ToJsonString());
    return texture["Version"].GetValue<int>();
}

// The maker's side of a change: a replaced texture gets the next version.
app.MapPut("/api/textures/{id:guid}", async (Guid id, HttpRequest request) =>
    Results.Ok(new { Id = id, Version = SaveTexture(id, (await JsonNode.ParseAsync(request.Body)).AsObject()) }));

app.MapDelete("/api/textures/{id:guid}", (Guid id) =>
{
    if (!File.Exists(TextureFile(id))) return Results.NotFound();
    File.Delete(TextureFile(id));
    return Results.NoContent();
});

// Of the textures a document holds, at the versions it fetched: those removed here, and those replaced since.
app.MapPost("/api/textures/verify", (List<TextureVersion> textures) => new
{
    Removed = textures.Where(t => ReadTexture(t.Id) == null).Select(t => t.Id),
    Changed = textures.Where(t => ReadTexture(t.Id)?["Version"]?.GetValue<int>() > t.Version).Select(t => t.Id),
});

// Each project that is posted is stored under a new id; its services page is built from it.
var projects = new System.Collections.Concurrent.ConcurrentDictionary<Guid, JsonObject>();

app.MapPost("/api/projects", (JsonObject project) =>
{
    var id = Guid.NewGuid();
    projects[id] = project;
    return new { ProjectId = id.ToString() };
});

app.MapGet("/api/services/{id:guid}", (Guid id, HttpRequest request) =>
    projects.ContainsKey(id) ? Results.Text($"{request.Scheme}://{request.Host}/services/{id}") : Results.NotFound());

app.MapGet("/services/{id:guid}", (Guid id) =>
{
    if (!projects.TryGetValue(id, out var project)) return Results.NotFound();
    string Html(JsonNode node) => System.Net.WebUtility.HtmlEncode(node is JsonValue value && value.TryGetValue(out double number)
        ? number.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : node?.ToString() ?? "");
    var page = new System.Text.StringBuilder($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Services</title></head><body>" +
        $"<h1>{Html(project["ProjectName"])}</h1><p>{Html(project["Address"])} ({Html(project["Latitude"])}°, {Html(project["Longitude"])}°)</p>" +
        $"<p>Total area {Html(project["TotalArea"])} m², total volume {Html(project["TotalVolume"])} m³</p>");
    foreach (var used in project["Textures"]?.AsArray() ?? new JsonArray())
    {
        var texture = ReadTexture(used["TextureId"].GetValue<Guid>());
        page.Append($"<h2>{Html(texture?["Name"] ?? used["TextureId"])}</h2><p>{Html(used["Area"])} m²</p><ul>");
        foreach (var article in texture?["ArticleMix"]?.AsArray() ?? new JsonArray())
            page.Append($"<li><a href=\"{Html(article["ProductUrl"])}\">{Html(article["ArticleCode"])}</a></li>");
        page.Append("</ul>");
    }
    return Results.Content(page.Append("</body></html>").ToString(), "text/html");
});

// The website's part: a texture created for a project is stored, and its id sent to that project's sockets.
var sockets = new System.Collections.Concurrent.ConcurrentDictionary<System.Net.WebSockets.WebSocket, string>();
app.UseWebSockets();

app.Map("/ws/{project}", async (string project, HttpContext context) =>
{
    if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    var socket = await context.WebSockets.AcceptWebSocketAsync();
    sockets[socket] = project;
    try
    {
        while (socket.State == System.Net.WebSockets.WebSocketState.Open) await socket.ReceiveAsync(new byte[256], default);
    }
    catch (System.Net.WebSockets.WebSocketException) { }
    sockets.TryRemove(socket, out _);
    return Results.Empty;
});

app.MapPost("/api/relay/{project}", async (string project, HttpRequest request) =>
{
    var id = Guid.NewGuid();
    SaveTexture(id, (await JsonNode.ParseAsync(request.Body)).AsObject());
    int delivered = 0;
    foreach (var socket in sockets.Where(s => s.Value == project).Select(s => s.Key))
    {
        try
        {
            await socket.SendAsync(System.Text.Encoding.UTF8.GetBytes(id.ToString()), System.Net.WebSockets.WebSocketMessageType.Text, true, default);
            delivered++;
        }
        catch (Exception) { sockets.TryRemove(socket, out _); }
    }
    return new { Id = id, Delivered = delivered };
});

app.MapGet("/create/{project}", (string project) => Results.Content(
    File.ReadAllText(Path.Combine(pages, "create.html")).Replace("{project}", System.Net.WebUtility.HtmlEncode(project)), "text/html"));

app.MapGet("/pages/{name}", (string name) =>
    File.Exists(Path.Combine(pages, Path.GetFileName(name))) ? Results.File(Path.Combine(pages, Path.GetFileName(name)), "text/html") : Results.NotFound());

app.Run();

record TextureVersion(Guid Id, int Version);
