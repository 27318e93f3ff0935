using System;
using System.IO;
using System.Linq;
using Android.StandIn;
using Microsoft.AspNetCore.Http;
using PELTAFEN.Android;
using Xunit;

namespace PELTAFEN.Tests
{
    // The app as the device runs it: a fresh phone (data folder) and a fresh server state for each test.
    [Collection("Server")]
    public abstract class AppTest : IDisposable
    {
        protected readonly ServerFixture Server;
        protected readonly string DataDir;
        protected string Screen;

        protected AppTest(ServerFixture server)
        {
            Server = server;
            // Reset before the device starts, so the app's first requests see the sample data.
            server.Reset();
            // A new folder per test, so no stored account or cached data carries over.
            DataDir = Path.Combine(Path.GetTempPath(), "peltafen-test-" + Guid.NewGuid().ToString("N"));
            Device.Start(typeof(MainApplication), DataDir);
        }

        // Runs the device commands in order; returns (and keeps in Screen) the last screen.
        protected string Run(params string[] commands)
        {
            // Each command's screen replaces the last. Shows and DoesNotShow only check the final
            // one.
            foreach (var c in commands) Screen = Device.Run(c);
            return Screen;
        }

        // Every API call gets this reply while the result is held: what the server's rules (not rebuilt) would answer.
        protected IDisposable Canned(int code, string body) => Server.Answer(async (ctx, server) =>
        {
            // Non-API requests still get the server's real answer.
            if (!ctx.Request.Path.StartsWithSegments("/api")) { await server(); return; }
            ctx.Response.StatusCode = code;
            ctx.Response.ContentType = "application/json";
            await ctx.Response.WriteAsync(body);
        });

        protected void Shows(params string[] texts)
        {
            foreach (var t in texts) Assert.True(Screen.Contains(t), "expected \"" + t + "\" on screen:\n" + Screen);
        }

        protected void DoesNotShow(params string[] texts)
        {
            foreach (var t in texts) Assert.False(Screen.Contains(t), "did not expect \"" + t + "\" on screen:\n" + Screen);
        }

        public void Dispose()
        {
            Device.Stop();
            // A folder that can't be deleted is left in temp rather than failing the test.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
