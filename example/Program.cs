/*
 * Starts the example web app with controllers using Newtonsoft JSON. The open generic singleton
 * registration gives one MemoryStore per entity type. The three in-memory repositories are handed
 * to AddReportDashboard.
 */
using LANDANIX.Module.Dashboard.Example;
using LANDANIX.Module.Dashboard.Extensions;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddControllers().AddNewtonsoftJson();
builder.Services.AddSingleton(typeof(MemoryStore<>));
builder.Services.AddReportDashboard(b =>
{
    b.RegisterDashboardRepository<MemoryDashboardRepository>();
    b.RegisterDashboardParameterRepository<MemoryDashboardParameterRepository>();
    b.RegisterDashboardCategoryRepository<MemoryDashboardCategoryRepository>();
});

var app = builder.Build();
app.MapControllers();
app.Run();
