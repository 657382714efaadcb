using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MP.Stats.Data;
using MP.Stats.Services;
using System.Collections.Generic;

namespace MP.Stats.Tests
{
    /// <summary>
    /// Registers the services as Program.cs does, over the given connection string (none: the
    /// service is built without a database).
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
            ctx.Services.AddMemoryCache();
            ctx.Services.AddDistributedMemoryCache();
            ctx.Services.AddScoped<MessageService>();
            ctx.Services.AddScoped<MpStatsService>();
            ctx.Services.AddScoped<BlazorTimer>();
            return ctx;
        }
    }
}
