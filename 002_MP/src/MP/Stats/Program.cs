/*
 * Sets up a Blazor Server host: Razor Pages and the Blazor hub, the services the components
 * inject, and a fallback that sends every unmatched path to the _Host page, where the components
 * start.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using MP.Stats.Data;
using MP.Stats.Services;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddRazorPages();
builder.Services.AddServerSideBlazor();
Program.AddStatsServices(builder.Services);

var app = builder.Build();

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error");
}

app.UseStaticFiles();
app.UseRouting();
app.MapRazorPages();
app.MapBlazorHub();
app.MapFallbackToPage("/_Host");

app.Run();

public partial class Program
{
    /// <summary>
    /// The services that the pages and components inject.
    /// </summary>
    public static void AddStatsServices(IServiceCollection services)
    {
        services.AddMemoryCache();
        services.AddDistributedMemoryCache();
        services.AddScoped<MessageService>();
        services.AddScoped<MpStatsService>();
        // In Blazor Server a scoped service lives as long as one circuit, so each browser
        // connection gets its own instances.
        services.AddScoped<BlazorTimer>();
    }
}
