using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using PELTAFEN.Server;
using Xunit;

namespace PELTAFEN.Tests
{
    // The replacement server (stubs/Server) in-process on 127.0.0.1 with a free port; the three settings point at it.
    public class ServerFixture : IDisposable
    {
        private readonly WebApplication app;
        private Srv srv;
        private Func<HttpContext, Func<Task>, Task> answer;

        public string BaseUrl { get; }
        public string SampleJson { get; }
        // "VERB /path" of each request since the last Reset.
        public List<string> Requests { get; } = new List<string>();

        public ServerFixture()
        {
            var dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "stubs", "Server", "tournament.json"))) dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            SampleJson = File.ReadAllText(Path.Combine(dir, "stubs", "Server", "tournament.json"));
            // Reset runs before the server starts, so srv already holds the sample when the first
            // request arrives.
            Reset();
            var builder = WebApplication.CreateBuilder();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // Port 0 lets the OS pick a free port. The real address is read back from app.Urls
            // once the app has started.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            app = builder.Build();
            app.Run(ctx =>
            {
                Func<Task> server = () =>
                {
                    // Requests come in on server threads while tests read the list, so every
                    // access takes the same lock.
                    lock (Requests) Requests.Add(ctx.Request.Method + " " + ctx.Request.Path);
                    return srv.Handle(ctx);
                };
                // Answer is copied once, so an Undo that runs between the null check and the call
                // cannot leave a null delegate.
                var a = answer;
                return a != null ? a(ctx, server) : server();
            });
            app.StartAsync().Wait();
            BaseUrl = app.Urls.First().TrimEnd('/');
            // These are process-wide variables. They are set only after start, so they carry the
            // real port.
            foreach (var name in new[] { "PELTAFEN_API_URL", "PELTAFEN_DOCDB_URL", "PELTAFEN_FILES_URL" }) Environment.SetEnvironmentVariable(name, BaseUrl);
        }

        // A fresh server state from the given data (the sample when null); clears Requests.
        public void Reset(string json = null)
        {
            srv = new Srv(json ?? SampleJson);
            lock (Requests) Requests.Clear();
        }

        // While the result is held, a test answers the requests: a reply that the server's own rules (not rebuilt) would give,
        // or the server's reply (the second argument) as it is or changed.
        public IDisposable Answer(Func<HttpContext, Func<Task>, Task> answer)
        {
            this.answer = answer;
            return new Undo(() => this.answer = null);
        }

        private sealed class Undo : IDisposable
        {
            private readonly Action undo;
            public Undo(Action undo) { this.undo = undo; }
            public void Dispose() => undo();
        }

        /// <summary>
        /// This is a substring match: "/docs" matches every request whose path contains it.
        /// </summary>
        public List<string> Seen(string path)
        {
            lock (Requests) return Requests.Where(r => r.Contains(path)).ToList();
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
            ((IDisposable)app).Dispose();
        }
    }

    /// <summary>
    /// All tests in the "Server" collection share one fixture and run one after another, which lets
    /// each test class Reset the shared state.
    /// </summary>
    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }
}
