/*
 * Stand-in for the remote repair service, run on this machine: it keeps uploaded files and repair
 * jobs in memory and serves the calls that CyroNix's BrimetixClient2 makes. A job measures the
 * uploaded model for real but repairs no geometry: the repaired file is the upload under a new id.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace RepairService
{
    public static class RepairServer
    {
        private sealed record StoredFile(string Name, byte[] Data);

        public static async Task Main(string[] args)
        {
            WebApplication app = await StartAsync(args);
            await app.WaitForShutdownAsync();
        }

        /// <summary>
        /// Builds and starts the service with command-line arguments such as --urls
        /// http://127.0.0.1:5080; port 0 takes a free port, which app.Urls then gives.
        /// </summary>
        public static async Task<WebApplication> StartAsync(string[] args)
        {
            var files = new ConcurrentDictionary<string, StoredFile>();
            var jobs = new ConcurrentDictionary<string, JsonObject>();
            WebApplication app = WebApplication.CreateBuilder(args).Build();

            app.Use(async (context, next) =>
            {
                if (string.IsNullOrEmpty(context.Request.Headers["X-Authorization"]))
                {
                    context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                    return;
                }
                await next(context);
            });

            app.MapPost("/api/v101/files", async (HttpRequest request) =>
            {
                var body = new MemoryStream();
                await request.Body.CopyToAsync(body);
                byte[] data = body.ToArray();
                if (!string.Equals(Convert.ToHexStringLower(MD5.HashData(data)), request.Headers["X-File-MD5"], StringComparison.OrdinalIgnoreCase))
                {
                    return Results.BadRequest("X-File-MD5 does not match the body.");
                }
                string name = Encoding.UTF8.GetString(Convert.FromBase64String(request.Headers["X-Filename"].ToString()));
                string id = Guid.NewGuid().ToString();
                files[id] = new StoredFile(name, data);
                return Results.Json(new JsonObject { ["fileuuid"] = id }, statusCode: StatusCodes.Status201Created);
            });

            // Binding the body refuses one that is not labelled JSON with 415.
            app.MapPost("/api/v101/jobs", (JsonObject asked) =>
            {
                string fileId = (string)asked["jobparameter"];
                if ((string)asked["jobtype"] != "REPAIR")
                {
                    return Results.BadRequest("Only REPAIR jobs are known.");
                }
                if (fileId == null || !files.TryGetValue(fileId, out StoredFile file))
                {
                    return Results.NotFound();
                }
                string id = Guid.NewGuid().ToString();
                string now = DateTime.UtcNow.ToString("o");
                var job = new JsonObject
                {
                    ["jobuuid"] = id, ["jobtype"] = "REPAIR", ["jobparameter"] = fileId,
                    ["jobstatus"] = "SUCCESS", ["creationDate"] = now, ["lastchange"] = now, ["joberrmsg"] = "",
                };
                try
                {
                    JsonObject original = ModelMeasures.Measure(file.Name, fileId, file.Data);
                    string repairedId = Guid.NewGuid().ToString();
                    files[repairedId] = file;
                    // The repaired file holds the same bytes, so it has the same measures under its own id.
                    JsonObject repaired = original.DeepClone().AsObject();
                    repaired["fileuuid"] = repairedId;
                    job["original"] = new JsonArray(original);
                    job["repaired"] = new JsonArray(repaired);
                }
                catch (Exception e)
                {
                    job["jobstatus"] = "FAILED";
                    job["joberrmsg"] = "The model cannot be read: " + e.Message;
                }
                jobs[id] = job;
                return Results.Json(new JsonObject { ["jobuuid"] = id }, statusCode: StatusCodes.Status201Created);
            });

            app.MapGet("/api/v101/jobs/{id}", (string id) =>
            {
                if (!jobs.TryGetValue(id, out JsonObject job))
                {
                    return Results.NotFound();
                }
                JsonObject status = job.DeepClone().AsObject();
                status.Remove("original");
                status.Remove("repaired");
                return Results.Json(status);
            });

            app.MapGet("/api/v101/jobs/{id}/results", (string id) =>
                jobs.TryGetValue(id, out JsonObject job) ? Results.Json(job) : Results.NotFound());

            app.MapGet("/api/v101/files/{id}/data", (string id) =>
                files.TryGetValue(id, out StoredFile file) ? Results.Bytes(file.Data, "application/octet-stream") : Results.NotFound());

            await app.StartAsync();
            return app;
        }
    }
}
