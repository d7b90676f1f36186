// Stand-in for the SynoTix web service (it can't be reached from here): OAuth client-credentials tokens, the
// services whose area covers a point, feedback intake and the app's newest version, all from data.json beside
// it. It speaks the app's own wire types and writes each feedback it accepts to its output.
using System.Collections.Concurrent;
using System.Text.Json;
using SynoTix.Core.Services;

namespace SynoTixServer;

public class ServerData
{
    public List<ServerClient> clients { get; set; }
    public List<CoveredService> services { get; set; }
    public Dictionary<string, VersionResponse> versions { get; set; }
}

public class ServerClient
{
    public string id { get; set; }
    public string secret { get; set; }
}

public class CoveredService : FeedbackServiceDefinition
{
    /// <summary>South, west, north and east bounds in degrees.</summary>
    public double[] area { get; set; }

    public bool Covers(double lat, double lon) => lat >= area[0] && lon >= area[1] && lat <= area[2] && lon <= area[3];
}

public static class Server
{
    public static WebApplication Build(string[] args, TextWriter output)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var data = JsonSerializer.Deserialize<ServerData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        var tokens = new ConcurrentDictionary<string, bool>();

        bool Authorized(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ") && tokens.ContainsKey(header.Substring(7));
        }

        app.MapPost("/oauth2/token", async (HttpRequest request) =>
        {
            var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            if (form == null || form["grant_type"] != "client_credentials" ||
                !data.clients.Any(c => c.id == form["client_id"] && c.secret == form["client_secret"]))
                return Results.Json(new ErrorResponse { reason_code = 3, reason = "Unknown client" }, statusCode: 401);
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            return Results.Json(new { token_type = "Bearer", access_token = token, expires_in = 3600 });
        });

        app.MapGet("/api/v1/service", (HttpRequest request, double lat, double lon, string language, double? accuracy) =>
            Authorized(request)
                ? Results.Json(new GetFeedbackServiceResponse
                {
                    services = data.services.Where(s => s.Covers(lat, lon)).Cast<FeedbackServiceDefinition>().ToList()
                })
                : Results.Json(new ErrorResponse { reason_code = 3, reason = "Authorization failed" }, statusCode: 401));

        app.MapPost("/api/v1/feedback", (HttpRequest request, ApiFeedback feedback) =>
        {
            if (!Authorized(request))
                return Results.Json(new ErrorResponse { reason_code = 3, reason = "Authorization failed" }, statusCode: 401);
            if (!data.services.Any(s => s.id == feedback.service_id) || string.IsNullOrWhiteSpace(feedback.description))
                return Results.Json(new ErrorResponse { reason_code = 4, reason = "Invalid input data" }, statusCode: 400);
            feedback.id = Guid.NewGuid().ToString();
            output.WriteLine("Feedback received: " + JsonSerializer.Serialize(feedback));
            return Results.Json(new FeedbackCreatedResponse { feedback = feedback }, statusCode: 201);
        });

        app.MapGet("/api/v1/app/version", (string platform, string devicemodel) =>
            platform != null && data.versions.TryGetValue(platform, out var version) ? Results.Json(version) : Results.NotFound());

        return app;
    }
}
