/*
 * Starts the ApiServer on a free loopback port over a temporary copy of data.json and points the
 * site at it through an environment variable. It then starts the site on Kestrel at another free
 * port and reads the provider root from the repository store. xUnit creates one instance for the
 * "site" collection, shares it with every class marked with it, and disposes it after all of them.
 * Tests in one collection do not run in parallel, which lets single tests rewrite the shared data
 * file.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace Obnetro.Optimizely.DamConnector.Tests;

// The API stand-in over a copy of its data file, and the example site over it, both on 127.0.0.1.
public sealed class SiteFixture : IAsyncLifetime
{
    public const string MediaType = "obnetro.optimizely.damconnector.content.obnetromediaasset";
    public const string Structure = "/episerver/cms/stores/contentstructure";
    /// <summary>
    /// A temp copy lets tests rewrite the data without touching the data.json in the build output.
    /// </summary>
    public string DataFile { get; } = Path.GetTempFileName();
    public WebApplication Api { get; private set; }
    public WebApplicationFactory<Program> Site { get; } = new();
    public HttpClient Http { get; private set; }
    public string Root { get; private set; }

    public async Task InitializeAsync()
    {
        File.Copy(Path.Combine(AppContext.BaseDirectory, "data.json"), DataFile, true);
        var apiUrl = $"http://127.0.0.1:{FreePort()}";
        Api = ObnetroApi.ApiServer.Build(["--urls", apiUrl, "--DataFile", DataFile, "--Logging:LogLevel:Default=Warning"]);
        await Api.StartAsync();

        // The double underscore is the environment-variable form of the section separator, making
        // this Obnetro:Api:BaseApiAddress. It is set before StartServer, when the site builds its
        // configuration.
        Environment.SetEnvironmentVariable("Obnetro__Api__BaseApiAddress", apiUrl);
        var sitePort = FreePort();
        Site.UseKestrel(o => o.Listen(IPAddress.Loopback, sitePort));
        Site.StartServer();
        // Redirects are not followed, so tests can read Location headers.
        Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri($"http://127.0.0.1:{sitePort}") };
        Root = (await Get("/episerver/shell/stores/repository/obnetro-assets")).GetProperty("roots")[0].GetString();
    }

    public async Task DisposeAsync()
    {
        await Site.DisposeAsync();
        await Api.DisposeAsync();
        File.Delete(DataFile);
    }

    public async Task<JsonElement> Get(string path) => JsonDocument.Parse(await Http.GetStringAsync(path)).RootElement;

    public async Task<JsonElement[]> Items(string query) => (await Get($"{Structure}?{query}")).GetProperty("items").EnumerateArray().ToArray();

    /// <summary>
    /// Single throws unless exactly one child has the name.
    /// </summary>
    public async Task<JsonElement> Child(string parent, string name) =>
        (await Items($"query=getchildren&references={parent}")).Single(i => i.GetProperty("name").GetString() == name);

    public async Task<string> Link(string parent, string name) => (await Child(parent, name)).GetProperty("contentLink").GetString();

    /// <summary>
    /// Binding port 0 lets the system choose a free port. The listener is stopped at once, so
    /// nothing listens there until the caller binds it.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }
