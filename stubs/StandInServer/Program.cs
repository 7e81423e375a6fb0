// Stand-in server: the outside hosts that Briremex calls and that can't be reached here, on this machine. One file per
// host (an IStandInHost), each doing the real work on what it is given and on the data it holds; the program reaches it
// through its own settings (README, "Stand-ins"). Run: dotnet run --project stubs/StandInServer --urls http://127.0.0.1:5090
using StandIn;

var app = Server.Build(args);
app.Run();

namespace StandIn
{
    /// <summary>One outside host: maps its routes under its own path prefix.</summary>
    public interface IStandInHost
    {
        void Map(WebApplication app);
    }

    public static class Server
    {
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var app = builder.Build();
            foreach (var type in typeof(Server).Assembly.GetTypes()
                         .Where(t => typeof(IStandInHost).IsAssignableFrom(t) && t is { IsClass: true, IsAbstract: false })
                         .OrderBy(t => t.FullName, StringComparer.Ordinal))
                ((IStandInHost)Activator.CreateInstance(type)!).Map(app);
            return app;
        }

        /// <summary>Starts the stand-in on a free port of this machine (for tests); its address is app.Urls.First().</summary>
        public static async Task<WebApplication> StartAsync()
        {
            var app = Build(["--urls", "http://127.0.0.1:0"]);
            await app.StartAsync();
            return app;
        }
    }
}
