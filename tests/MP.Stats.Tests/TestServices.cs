using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;

namespace MP.Stats.Tests
{
    /// <summary>
    /// Registers the services through Program.AddStatsServices, over the given connection string
    /// (none: the service is built without a database).
    /// </summary>
    public static class TestServices
    {
        public static BunitContext Create(string connectionString = null)
        {
            BunitContext ctx = new BunitContext();
            ctx.JSInterop.Mode = JSRuntimeMode.Loose;
            IConfiguration configuration = new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["ConnectionStrings:Mp.Stats"] = connectionString })
                .Build();
            ctx.Services.AddSingleton(configuration);
            ctx.Services.AddLogging();
            Program.AddStatsServices(ctx.Services);
            return ctx;
        }
    }
}
