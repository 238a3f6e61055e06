// Stand-in for the model sites the program reads (HuggingFace, OpenModelDB, GitHub, PyPI): serves the sample data in data/ on 127.0.0.1.
using ModelSites;

ModelSitesServer.Create(args).Run();

namespace ModelSites
{
    public static class ModelSitesServer
    {
        /// <summary>
        /// Where it listens unless --urls says otherwise.
        /// </summary>
        public const string DefaultUrl = "http://127.0.0.1:5080";

        /// <summary>
        /// The server over a data folder (the --data argument, else data/ beside the server).
        /// </summary>
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            var dataDir = builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data");
            var app = builder.Build();
            app.MapHuggingFace(Path.Combine(dataDir, "huggingface"));
            app.MapOpenModelDb(Path.Combine(dataDir, "openmodeldb"));
            app.MapUpdates(Path.Combine(dataDir, "update"));
            app.MapAccounts();
            app.MapCivArchive(Path.Combine(dataDir, "civarchive"));
            app.MapCivitAi(Path.Combine(dataDir, "civitai"));
            app.MapGitHub(Path.Combine(dataDir, "github"));
            app.MapPyPi(Path.Combine(dataDir, "pypi"));
            return app;
        }
    }
}
