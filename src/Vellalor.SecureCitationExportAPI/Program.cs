/*
 * Registers controllers plus scoped citation and secret services, maps the controller routes and
 * runs the web host.
 */
using Vellalor.SecureCitationExportAPI.Services;
using Vellalor.SecureCitationExportAPI.Services.Interfaces;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddControllers();
builder.Services.AddScoped<ICitationService, CitationService>();
builder.Services.AddScoped<ISecretService, SecretService>();

var app = builder.Build();
app.MapControllers();
app.Run();
