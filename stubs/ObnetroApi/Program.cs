// Stand-in for the Obnetro DAM REST API v2 (a server that can't be had here): categories, asset search with
// category filter, free text, expand, paging and scrolling, over the JSON data file beside it (or --DataFile),
// read anew on each request.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ObnetroApi;

public static class ApiServer
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var dataFile = app.Configuration["DataFile"] ?? Path.Combine(app.Environment.ContentRootPath, "data.json");
        JsonNode Data() => JsonNode.Parse(File.ReadAllText(dataFile));

        app.MapGet("/v2/categories/{**path}", (string path) =>
        {
            var parent = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
            var items = new JsonArray();
            foreach (var category in Data()["categories"].AsArray())
            {
                var parts = ((string)category["path"]).Split('/');
                if (parts.Length == parent.Length + 1 && parent.SequenceEqual(parts.Take(parent.Length), StringComparer.OrdinalIgnoreCase))
                {
                    var item = category.DeepClone();
                    item["parts"] = new JsonArray(parts.Select(p => (JsonNode)p).ToArray());
                    items.Add(item);
                }
            }
            return Json(new JsonObject { ["items"] = items, ["total_count"] = items.Count });
        });

        app.MapGet("/v2/assets/search", (string query, string expand, int? offset, int? limit, bool? scroll) =>
            Search(Data(), query ?? "", expand, offset ?? 0, limit ?? 100, scroll == true));

        app.MapGet("/v2/assets/search/scroll", (string scroll_id, string expand, int? limit) =>
        {
            var state = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(scroll_id)));
            return Search(Data(), (string)state["query"], expand, (int)state["offset"], limit ?? 100, true);
        });

        return app;
    }

    // query: an optional category filter "cat:(Path/Below)" and free text matched against the filename.
    private static IResult Search(JsonNode data, string query, string expand, int offset, int limit, bool scroll)
    {
        var category = Regex.Match(query, @"cat:\(([^)]*)\)");
        var text = (category.Success ? query.Remove(category.Index, category.Length) : query).Trim();
        var expanded = (expand ?? "").Split(',', StringSplitOptions.TrimEntries);
        var matches = data["assets"].AsArray()
            .Where(a => !category.Success || a["categories"].AsArray().Any(c => string.Equals((string)c, category.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
            .Where(a => ((string)a["filename"]).Contains(text, StringComparison.OrdinalIgnoreCase))
            .ToList();
        var items = new JsonArray();
        foreach (var asset in matches.Skip(offset).Take(limit))
        {
            var item = asset.DeepClone().AsObject();
            foreach (var part in new[] { "file_properties", "security", "thumbnails" }.Except(expanded))
                item.Remove(part);
            items.Add(item);
        }
        var result = new JsonObject { ["total_count"] = matches.Count, ["items"] = items };
        if (scroll)
        {
            var next = new JsonObject { ["query"] = query, ["offset"] = offset + limit };
            result["scroll_id"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(next.ToJsonString()));
            result["scroll_timeout"] = "60000";
        }
        return Json(result);
    }

    private static IResult Json(JsonNode node) => Results.Content(node.ToJsonString(), "application/json");
}
