/*
 * Hosts the CMS with the connector's services added, then runs the site.
 */
using Obnetro.Optimizely.DamConnector;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddCms();
builder.Services.AddObnetroConnector();

var app = builder.Build();

app.MapCms();

app.Run();
