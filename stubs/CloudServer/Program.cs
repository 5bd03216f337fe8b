// Stands in for the licensing server and the cloud device/configuration APIs that
// Elsavan.Core's CloudService and InternetConnectionStatus call (CloudConstants URLs).
// Usage: CloudServer <port> [devices.json]; the data file may also come from CLOUDSERVER_DATA.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
var dataFile = args.Length > 1 ? args[1]
    : Environment.GetEnvironmentVariable("CLOUDSERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "devices.json");
var data = JsonNode.Parse(File.ReadAllText(dataFile), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

// The callers join base URLs (any path prefix) with paths that may start with '/', giving '//';
// keep only the route part so that any CloudConstants prefix reaches the routes below.
app.Use((ctx, next) =>
{
    var m = Regex.Match(ctx.Request.Path.Value ?? "", "/(HealthCheck|License/|Devices/|DeviceConfigurations/).*$");
    if (m.Success) ctx.Request.Path = Regex.Replace(m.Value, "/+", "/");
    return next();
});
app.UseRouting();

JsonNode Device(string id) => data.AsArray()
    .FirstOrDefault(d => (string)d["SerialNumber"] == id || (string)d["DeviceId"] == id);
bool HasApiKey(HttpContext ctx) => ctx.Request.Headers.ContainsKey("X-Callisto-ApiKey");
var asIs = new JsonSerializerOptions { PropertyNamingPolicy = null };

app.MapGet("/HealthCheck", () => Results.Ok("Healthy"));

// Licensing always refuses: no activation key, release refused, no dealer info.
app.MapPost("/License/Register", () => Results.Json(new { Status = "InvalidKey", ActivationKey = (string)null }, asIs));
app.MapPost("/License/Release", () => Results.Json(false));
app.MapGet("/License/DealerInfo", () => Results.StatusCode(403));

app.MapGet("/DeviceConfigurations/{id}/Tasks", (string id, HttpContext ctx) =>
    !HasApiKey(ctx) ? Results.Unauthorized()
    : Device(id) is JsonNode d ? Results.Content(d["Tasks"].ToJsonString(), "application/json") : Results.NotFound());

app.MapGet("/Devices/{serial}/FirmwareCheck", (string serial, HttpContext ctx) =>
    !HasApiKey(ctx) ? Results.Unauthorized()
    : Device(serial) is JsonNode d ? Results.Json(new
    {
        CurrentVersion = (string)d["FirmwareVersion"],
        LatestVersion = (string)d["LatestFirmwareVersion"],
        UpdateAvailable = (string)d["FirmwareVersion"] != (string)d["LatestFirmwareVersion"]
    }, asIs) : Results.NotFound());

app.MapGet("/Devices/{serial}/Status", (string serial, HttpContext ctx) =>
    !HasApiKey(ctx) ? Results.Unauthorized()
    : Device(serial) is JsonNode d ? Results.Json(new
    {
        DeviceId = (string)d["DeviceId"],
        Hub = (string)d["Hub"],
        ConnectionState = (string)d["ConnectionState"],
        Status = (string)d["Status"],
        DeviceToCloudMessageTest = (string)d["DeviceToCloudMessageTest"],
        DesiredFirmwareVersion = (string)d["LatestFirmwareVersion"],
        ReportedFirmwareVersion = (string)d["FirmwareVersion"]
    }, asIs) : Results.NotFound());

app.Run();
