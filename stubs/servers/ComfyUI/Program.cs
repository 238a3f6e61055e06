// Stand-in for the ComfyUI server (a renderer, not rebuilt): lists the model files of a data folder's
// Models, runs queued graphs as plain images computed from their inputs, reports progress over /ws.
using ComfyUI;

ComfyServer.Create(args).Run();

namespace ComfyUI
{
    public static class ComfyServer
    {
        /// <summary>
        /// Where it listens unless --urls says otherwise.
        /// </summary>
        public const string DefaultUrl = "http://127.0.0.1:8188";

        /// <summary>
        /// The server over a data folder (the --data argument, else the SM_DATA_DIR variable) whose
        /// Models folder holds the model files it lists.
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(DefaultUrl);

            var dataDir =
                builder.Configuration["data"] ?? Environment.GetEnvironmentVariable("SM_DATA_DIR") ?? Directory.GetCurrentDirectory();
            var app = builder.Build();
            app.UseWebSockets();
            app.MapComfy(new ComfyState(Path.Combine(dataDir, "Models")));
            return app;
        }
    }
}
