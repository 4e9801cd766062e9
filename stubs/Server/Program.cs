// The game's back-end server stand-in: answers every route that the client SDK calls, from in-memory
// state, in the reply envelope that the SDK reads. It is not the real server: no storage, no billing.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Server
{
    public static class Program
    {
        /// <summary>
        /// The Local environment's ApiServer in BuildConfig.
        /// </summary>
        public const string DefaultUrl = "http://localhost:9000/";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the stand-in with its routes. It listens on the address given with --urls, else on
        /// DefaultUrl.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory
            });
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

            var backend = new Backend(Path.Combine(AppContext.BaseDirectory, "Resources", "Data"));
            builder.Services.AddSingleton(backend);

            var app = builder.Build();
            backend.Map(app);
            return app;
        }

        /// <summary>
        /// Starts the stand-in on url and returns it running; "http://127.0.0.1:0" takes a free port,
        /// which app.Urls then names. Stop it with StopAsync or DisposeAsync.
        /// </summary>
        public static WebApplication Start(string url)
        {
            var app = Build(new[] { "--urls", url });
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }
    }
}
