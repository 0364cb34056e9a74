// Stand-in for the maker's catalogue server (not available here): the routes HttpProvider calls, answered from catalogue.json.
using System.IO.Compression;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CatalogueServer;

public static class CatalogueServerApp
{
    // A 1x1 transparent PNG: every catalogue image is a blank placeholder.
    private static readonly byte[] BlankPng = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

    private static readonly JsonSerializerOptions Readable = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public static WebApplication Build(string url, string dataPath)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        var c = new Catalogue(dataPath);

        IResult Json(JsonNode node) => node is null ? Results.NotFound() : Results.Text(node.ToJsonString(Readable), "application/json", Encoding.UTF8);
        // "/plugin/pre-release-{client}-..." is the preview route: the stand-in keeps no preview catalogue (Unauthorized).
        IResult ForClient(string client, Func<IResult> answer) =>
            client.StartsWith("pre-release-") ? Results.Unauthorized() : c.HasClient(client) ? answer() : Results.NotFound();

        // Preview catalogue: the stand-in keeps none, so the add-in falls back to the release routes.
        app.MapGet("/equipments-preview/all", () => Results.Unauthorized());
        app.MapGet("/components/{componentId:int}/categories/{categoryId:int}/equipments-preview", () => Results.Unauthorized());

        app.MapGet("/equipments/all", () => Json(new JsonArray(c.Equipments.Select(c.EquipmentDto).ToArray())));
        app.MapGet("/components/{componentId:int}/categories/{categoryId:int}/equipments", (int componentId, int categoryId) =>
            Json(new JsonArray(c.Equipments.Select(c.EquipmentDto)
                .Where(e => (int)e["ComponentId"] == componentId && (int)e["CategoryId"] == categoryId).ToArray())));
        app.MapGet("/components/{componentId:int}/component-parameters", (int componentId) => Json(c.ComponentParameters(componentId)));
        app.MapGet("/components/{componentId:int}/component-types", (int componentId) => Json(new JsonArray(c.Root["ComponentTypes"].AsArray()
            .Where(t => (int)t["ComponentId"] == componentId)
            .Select(t => (JsonNode)new JsonObject { ["Id"] = (int)t["Id"], ["Name"] = (string)t["Name"] }).ToArray())));

        app.MapGet("/equipments/{id:int}", (int id) => Json(c.Equipment(id) is { } e ? c.EquipmentDto(e) : null));
        app.MapGet("/equipments/{id:int}/symbols", (int id) => Json(c.Equipment(id) is { } e ? c.Symbols(e) : null));
        app.MapGet("/equipments/{id:int}/configuration", (int id) => Json(c.Equipment(id) is { } e ? c.Configuration(e) : null));
        app.MapGet("/equipments/{id:int}/equipment-engineOrDrive-parameters-rules", (int id) => Json(c.Equipment(id) is { } e ? c.EngineRules(e) : null));
        app.MapGet("/equipments/{id:int}/families", (int id) => Json(c.Equipment(id) is { } e ? c.Families(e) : null));
        app.MapGet("/equipments/{id:int}/imageIds", (int id) => Json(c.Equipment(id)?["ImageIds"]?.DeepClone() ?? null));
        app.MapGet("/equipment-images/{id:int}", (int id) =>
            c.Equipments.Any(e => e["ImageIds"].AsArray().Any(i => (int)i == id)) ? Results.Bytes(BlankPng, "image/png") : Results.NotFound());
        app.MapGet("/equipment-families/{fileId:int}", (int fileId) =>
            c.FamilyFile(fileId) is { } file ? Results.Bytes(Encoding.UTF8.GetBytes(file.ToJsonString(Readable)), "application/octet-stream") : Results.NotFound());

        app.MapGet("/parameters/ifc-all", () => Json(c.Root["IfcParameters"].DeepClone()));
        app.MapGet("/relations/parameters", () => Json(c.RelationParameters()));
        app.MapGet("/parameters/mapping", () => Json(c.Mappings()));
        app.MapPost("/check-parameters", (CheckParametersRequest r) => Json(c.CheckParameters(r.Parameters ?? [])));

        app.MapGet("/fop/{client}-version", (string client) => ForClient(client, () => Results.Text(c.Root["FopVersion"].ToJsonString(), "application/json")));
        app.MapGet("/fop/{client}-file", (string client) => ForClient(client, () => Results.Text(c.FopText(), "text/plain", Encoding.UTF8)));
        app.MapGet("/plugin/{client}-version", (string client) => ForClient(client, () => Results.Text((string)c.Root["PluginVersion"])));
        app.MapGet("/plugin/{client}-file", (string client) => ForClient(client, () =>
        {
            string version = (string)c.Root["PluginVersion"];
            var ms = new MemoryStream();
            using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (var w = new StreamWriter(zip.CreateEntry("version.txt").Open()))
                w.Write($"{client} {version}");
            return Results.File(ms.ToArray(), "application/zip", $"{client}-{version}.zip");
        }));
        app.MapGet("/user-manual", () => Results.File(Encoding.UTF8.GetBytes(c.UserManualText()), "text/plain", (string)c.Root["UserManual"]));

        app.MapPost("/mark-parsing", (MarkParsingRequest r) => Json(new MarkParser(c).Parse(r.EquipmentId, r.Mark)));
        app.MapPost("/mark-array-parsing", (List<MarkParsingRequest> rs) =>
            Json(new JsonArray(rs.Select(r => (JsonNode)new MarkParser(c).Parse(r.EquipmentId, r.Mark)).ToArray())));

        app.MapPost("/increase-project-info", (JsonObject body) => Record("project-info", body));
        app.MapPost("/increase-download-statistic", (JsonObject body) => Record("download-statistic", body));

        // The maker's channel calculation is not rebuilt: this plain answer, built from the request, lets the code run.
        app.MapPost("/channel-calculation", (JsonObject r) => Json(new JsonObject
        {
            ["SystemType"] = r["SystemType"]?.DeepClone(),
            ["Shape"] = r["Shape"]?.DeepClone(),
            ["BlockCount"] = r["Blocks"]?.AsArray().Count ?? 0,
            ["SupplyPressureDrop"] = r["SyplyAirPressureDrop"]?.DeepClone(),
            ["ExhaustPressureDrop"] = r["ExhaustAirPressureDrop"]?.DeepClone(),
        }));
        return app;
    }

    private static IResult Record(string kind, JsonObject body)
    {
        Console.WriteLine($"{kind}: {body.ToJsonString(Readable)}");
        return Results.Ok();
    }
}

internal record MarkParsingRequest(int EquipmentId, string Mark);
internal record CheckParametersRequest(int EquipmentId, List<string> Parameters);
