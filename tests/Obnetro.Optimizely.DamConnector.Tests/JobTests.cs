/*
 * Tests the connector through the running site. It covers service and option registration, the
 * provider and its root, and browsing, paging and search through the CMS content-structure store.
 * It also covers the metadata sync job, caching, public links, the asset URL builder, thumbnails,
 * preview, store models, approvals and the assets pane. Most tests reach the site over HTTP and
 * find content by name with SiteFixture's helpers; the rest resolve services from the site
 * directly. All tests share one site and one data file, so those that change the data file or the
 * shared options restore them in a finally block.
 */
using System.Net;
using System.Text.Json;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.Approvals.Internal;
using EPiServer.Core;
using EPiServer.Framework.Cache;
using EPiServer.Shell.Modules;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.DamConnector.Content;
using Obnetro.Optimizely.DamConnector.Editing;
using Obnetro.Optimizely.DamConnector.Helpers;
using Obnetro.Optimizely.DamConnector.Jobs;
using Obnetro.Optimizely.DamConnector.Settings;
using Xunit;

namespace Obnetro.Optimizely.DamConnector.Tests;

// Each job of shared/JOBS.md from the example site, with the branches it rests on.
[Collection("site")]
public class JobTests(SiteFixture site)
{
    /// <summary>
    /// Resolves from the running site's container, so services come with the site's configuration,
    /// including the API address SiteFixture sets.
    /// </summary>
    private T Service<T>() => site.Site.Services.GetRequiredService<T>();

    [Fact]
    public void Register_binds_options_api_client_approval_service_and_module()
    {
        var options = Service<IOptions<ObnetroOptions>>().Value;
        // Token and BrandUrl come from the site's configuration. The named client's base address
        // is the one SiteFixture passes in through the Obnetro__Api__BaseApiAddress variable.
        Assert.Equal(("example-token", "https://cloud.obnetro.net"), (options.Api.Token, options.BrandUrl));
        var http = Service<IHttpClientFactory>().CreateClient("Obnetro");
        Assert.Equal(new Uri(options.Api.BaseApiAddress), http.BaseAddress);
        Assert.Equal("Bearer example-token", http.DefaultRequestHeaders.Authorization?.ToString());
        // Resolving the CMS ApprovalService yields the connector's type, whose effect the approval
        // test below checks through the store.
        Assert.IsType<ObnetroApprovalService>(Service<ApprovalService>());
        Assert.Contains(Service<IOptions<ProtectedModuleOptions>>().Value.Items, m => m.Name == "Obnetro.Optimizely.DamConnector");

        // A separate container shows where each value comes from. BrandUrl comes only from the
        // in-memory configuration registered as IConfiguration, and the token only from the setup
        // delegate. MediaCacheDuration comes from neither, so its 60 minutes comes from the
        // connector itself.
        var services = new ServiceCollection().AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string> { ["Obnetro:BrandUrl"] = "https://brand.example" }).Build());
        var bound = services.AddObnetroConnector(o => o.Api.Token = "from-setup").BuildServiceProvider().GetRequiredService<IOptions<ObnetroOptions>>().Value;
        Assert.Equal(("https://brand.example", "from-setup", TimeSpan.FromMinutes(60)), (bound.BrandUrl, bound.Api.Token, bound.Content.MediaCacheDuration));
    }

    [Fact]
    public void Initialize_registers_the_root_and_the_provider_at_it()
    {
        // The root found by name must be the same one the repository store reported when
        // SiteFixture started.
        var root = Service<ContentRootService>().Get("Obnetro Asset Library");
        Assert.Equal(site.Root, root.ToString());
        // The provider registered under obnetro-assets has that root as its entry point, so it
        // serves the content below it.
        var provider = Assert.IsType<ObnetroProvider>(Service<IContentProviderManager>().GetProvider("obnetro-assets"));
        Assert.Equal(root, provider.EntryPoint);
        Assert.Equal("Obnetro Asset Library", Service<IContentLoader>().Get<IContent>(root).Name);
    }

    [Fact]
    public async Task Browse_lists_categories_as_folders_and_assets_by_type()
    {
        // At the root, folders for the top-level categories come first, then all four assets in
        // the data file's order. The last dot-separated part of typeIdentifier shows the content
        // type each asset was mapped to: .mp4 to the video type, .pdf to the generic media type.
        var root = await site.Items($"query=getchildren&references={site.Root}");
        Assert.Equal(["Marketing:obnetroassetfolder", "Products:obnetroassetfolder", "Beach.jpg:obnetroimageasset", "Launch.mp4:obnetrovideoasset", "Brochure.pdf:obnetromediaasset", "Teaser.png:obnetroimageasset"],
            root.Select(i => $"{i.GetProperty("name")}:{i.GetProperty("typeIdentifier").GetString().Split('.')[^1]}"));

        // Under Marketing only its subcategory and Beach.jpg appear. The server's category filter
        // compares whole category paths, so assets filed under Marketing/Campaigns are not listed
        // one level up.
        var marketing = await site.Items($"query=getchildren&references={await site.Link(site.Root, "Marketing")}");
        Assert.Equal(["Campaigns", "Beach.jpg"], marketing.Select(i => i.GetProperty("name").GetString()));

        // The contentdata store carries the mapped properties, here the video's duration and the
        // external id from the DAM.
        var video = await site.Get($"/episerver/cms/stores/contentdata/{await site.Link(site.Root, "Launch.mp4")}");
        Assert.Equal(42.5, video.GetProperty("properties").GetProperty("Duration").GetDouble());
        Assert.Equal("ext-launch", video.GetProperty("properties").GetProperty("ObnetroExternalId").GetString());

        // No release date is live at once; a future one waits.
        var status = new List<VersionStatus>();
        // Content is loaded through IContentLoader to read its version status. Teaser.png carries
        // a release date in 2099 (asserted in ApiClientTests), hence DelayedPublish.
        foreach (var name in new[] { "Brochure.pdf", "Teaser.png" })
            status.Add(Service<IContentLoader>().Get<ObnetroMediaAsset>(ContentReference.Parse(await site.Link(site.Root, name))).Status);
        Assert.Equal([VersionStatus.Published, VersionStatus.DelayedPublish], status);
    }

    [Fact]
    public async Task Paged_children_give_the_asked_range_and_the_total()
    {
        // Filtering getpagedchildren to the media type leaves the folders out, so the range runs
        // over the four assets. Start 1 with length 2 gives the second and third assets, end is 1
        // + 2 = 3, and total still counts all four.
        var page = await site.Get($"{SiteFixture.Structure}?query=getpagedchildren&typeIdentifiers={SiteFixture.MediaType}&references={site.Root}&start=1&length=2");
        Assert.Equal(["Launch.mp4", "Brochure.pdf"], page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("name").GetString()));
        Assert.Equal((1, 3, 4), (page.GetProperty("start").GetInt32(), page.GetProperty("end").GetInt32(), page.GetProperty("total").GetInt32()));

        // Links are chained by name, root to Marketing to Campaigns, because SiteFixture.Link
        // looks only one level down.
        var campaigns = await site.Link(await site.Link(site.Root, "Marketing"), "Campaigns");
        // Length 10 exceeds what the folder holds, so only its two assets come back.
        var inFolder = await site.Items($"query=getpagedchildren&typeIdentifiers={SiteFixture.MediaType}&references={campaigns}&start=0&length=10");
        Assert.Equal(["Launch.mp4", "Teaser.png"], inFolder.Select(i => i.GetProperty("name").GetString()));
    }

    [Fact]
    public async Task Search_matches_filenames_within_the_current_folder_and_nothing_for_empty_text()
    {
        // Without currentFolderRef the search covers all assets, matching "TEA" in filenames
        // regardless of case.
        Assert.Equal("Teaser.png", (await site.Items("query=searchwidenassets&queryText=TEA")).Single().GetProperty("name").GetString());
        var campaigns = await site.Link(await site.Link(site.Root, "Marketing"), "Campaigns");
        // With currentFolderRef only the Campaigns assets are searched, and "a" occurs in both of
        // their names.
        Assert.Equal(["Launch.mp4", "Teaser.png"], (await site.Items($"query=searchwidenassets&queryText=a&currentFolderRef={campaigns}")).Select(i => i.GetProperty("name").GetString()));
        // The server would match every filename for empty text, because string.Contains("") is
        // true. The empty result is therefore produced on the site side.
        Assert.Empty(await site.Items("query=searchwidenassets&queryText="));
    }

    [Fact]
    public async Task Metadata_sync_job_refreshes_mapped_assets_with_the_dams_new_metadata()
    {
        // The link is taken before the rename, so the same content can be read back by link once
        // its name has changed.
        var beach = await site.Link(site.Root, "Beach.jpg");
        var data = await File.ReadAllTextAsync(site.DataFile);
        try
        {
            // The server reads the data file on each request, so rewriting it changes what the job
            // sees without restarting anything.
            await File.WriteAllTextAsync(site.DataFile, data.Replace("\"Beach.jpg\"", "\"Beach-renamed.jpg\""));
            // The job is started by its id through the CMS admin jobs endpoint, and the response
            // body is the job's result message. The count covers all four assets, not only the
            // renamed one.
            var result = await (await site.Http.PostAsync("/episerver/cms/admin/jobs/b09d422c-0e7e-4a18-9d86-ef6ba39ffc51", null)).Content.ReadAsStringAsync();
            Assert.Equal("Job completed successfully. Total assets updated: 4. Total errors: 0.", result);
            Assert.Equal("Beach-renamed.jpg", (await site.Get($"/episerver/cms/stores/contentdata/{beach}")).GetProperty("name").GetString());
        }
        finally
        {
            // The original data is written back and the job run again, so other tests on the
            // shared fixture see Beach.jpg under its old name whatever the outcome here.
            await File.WriteAllTextAsync(site.DataFile, data);
            await site.Http.PostAsync("/episerver/cms/admin/jobs/b09d422c-0e7e-4a18-9d86-ef6ba39ffc51", null);
        }
    }

    [Fact]
    public void Metadata_sync_job_reports_an_unreachable_dam()
    {
        // FreePort returns a port that was just released, so nothing listens there and connecting
        // fails.
        var unreachable = new ServiceCollection().AddHttpClient("Obnetro", c => c.BaseAddress = new Uri($"http://127.0.0.1:{SiteFixture.FreePort()}")).Services
            .BuildServiceProvider().GetRequiredService<IHttpClientFactory>();
        // The job is built by hand around the failing client, with the site's repository and
        // options. Execute reports the failed call in its returned message rather than throwing.
        var job = new ObnetroMetadataSyncJob(new ObnetroClient(unreachable), Service<IObnetroRepository>(), Service<IOptions<ObnetroOptions>>(), NullLogger<ObnetroMetadataSyncJob>.Instance);
        Assert.StartsWith("'List By Search Query' call failed with error", job.Execute());
    }

    [Fact]
    public async Task Folders_and_media_are_cached_per_the_options_and_a_refresh_drops_them()
    {
        var link = ContentReference.Parse(await site.Link(site.Root, "Teaser.png"));
        var folder = ContentReference.Parse(await site.Link(site.Root, "Products"));
        var cache = Service<ISynchronizedObjectInstanceCache>();
        string Key(ContentReference l) => Service<IContentCacheKeyCreator>().CreateCommonCacheKey(l);
        var loader = Service<IContentLoader>();
        var content = Service<IOptions<ObnetroOptions>>().Value.Content;

        // Loading through IContentLoader stores that very instance in the synchronized cache under
        // the CMS common key, for an asset and for a folder alike.
        Assert.Same(loader.Get<ObnetroImageAsset>(link), cache.Get(Key(link)));
        Assert.Same(loader.Get<ObnetroAssetFolder>(folder), cache.Get(Key(folder)));
        // The asset is fetched straight from the API so the repository has DAM data to apply. A
        // true result means the asset was mapped, and the cache entry for its link is then gone.
        var asset = (await Service<IObnetroClient>().GetAssets(null, "file_properties", "Teaser", 0)).Items.Single();
        Assert.True(Service<IObnetroRepository>().UpdateMappedIdentityIfExists(asset));
        Assert.Null(cache.Get(Key(link)));

        // With media caching off on the shared options, a load no longer stores the asset. The
        // finally restores the flag because other tests read the same options instance.
        content.IsMediaCachingEnabled = false;
        try
        {
            loader.Get<ObnetroImageAsset>(link);
            Assert.Null(cache.Get(Key(link)));
        }
        finally
        {
            content.IsMediaCachingEnabled = true;
        }
    }

    [Fact]
    public async Task Public_link_goes_to_the_cdn_but_not_in_edit_or_preview()
    {
        var beach = await site.Link(site.Root, "Beach.jpg");
        // /link redirects an asset to its CDN address under BrandUrl, with mode=Edit to the CMS
        // preview route instead, and gives 404 for the root folder. Location is readable because
        // the fixture's client does not follow redirects.
        Assert.Equal("https://cloud.obnetro.net/content/ext-beach/jpeg/beach.jpg", (await site.Http.GetAsync($"/link/{beach}")).Headers.Location?.ToString());
        Assert.Equal($"/episerver/cms/preview/{beach}", (await site.Http.GetAsync($"/link/{beach}?mode=Edit")).Headers.Location?.ToString());
        Assert.Equal(HttpStatusCode.NotFound, (await site.Http.GetAsync($"/link/{site.Root}")).StatusCode);
    }

    [Fact]
    public async Task Asset_url_builder_adds_its_options_and_refuses_the_combinations_it_checks()
    {
        var beach = ContentReference.Parse(await site.Link(site.Root, "Beach.jpg"));
        // In both examples the query parameters appear in the order the calls were made. Cropping
        // without a background area gives crop=yes and cropping with one gives crop=no.
        var url = new ObnetroAssetUrlBuilder(beach).AddWidth(100).AddHeight(50).AddRetina().CropWithoutBackgroundArea().Keep("face").AddQuality(80).Build();
        Assert.Equal("https://cloud.obnetro.net/content/ext-beach/jpeg/beach.jpg?w=100&h=50&retina=true&crop=yes&keep=face&quality=80", url);
        Assert.EndsWith("?w=100&h=50&crop=no&color=ff0000", new ObnetroAssetUrlBuilder(beach).AddWidth(100).AddHeight(50).CropWithBackgroundArea().AddBackgroundColor("ff0000").Build());
        // A quality on its own needs no width or height.
        Assert.EndsWith("beach.jpg?quality=5", new ObnetroAssetUrlBuilder(beach).AddQuality(5).Build());

        // Assert.Throws matches System.Exception exactly, not a subclass. The lines build, in
        // turn: retina with only a width, a background-area crop with only a height, and keep on
        // its own. Then keep with a background-area crop, a background colour with no crop, and a
        // background colour with the crop that has no background area.
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).AddWidth(100).AddRetina().Build());
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).AddHeight(100).CropWithBackgroundArea().Build());
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).Keep("face").Build());
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).AddWidth(1).AddHeight(1).CropWithBackgroundArea().Keep("face").Build());
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).AddBackgroundColor("fff").Build());
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).AddWidth(1).AddHeight(1).CropWithoutBackgroundArea().AddBackgroundColor("fff").Build());
        // Quality 101 is refused as soon as it is added, with no Build call, while 5 and 80 pass
        // above.
        Assert.Throws<Exception>(() => new ObnetroAssetUrlBuilder(beach).AddQuality(101));
    }

    [Fact]
    public async Task Thumbnail_redirects_to_the_dams_thumbnail_or_a_built_image_url()
    {
        var beach = await site.Link(site.Root, "Beach.jpg");
        // For the image the route redirects to the DAM's 125px thumbnail. For the PDF it redirects
        // to the content URL under original, with w=80&h=80 added.
        Assert.Equal("https://cloud.obnetro.net/thumbnails/ext-beach/125px.jpg", (await site.Http.GetAsync($"/obnetro-asset-thumbnail/{beach}")).Headers.Location?.ToString());
        var brochure = await site.Link(site.Root, "Brochure.pdf");
        Assert.Equal("https://cloud.obnetro.net/content/ext-brochure/original/brochure.pdf?w=80&h=80", (await site.Http.GetAsync($"/obnetro-asset-thumbnail/{brochure}")).Headers.Location?.ToString());

        // Text that is not a content reference, a provider link with another id, and the root
        // folder each give 404.
        foreach (var bad in new[] { "abc", "999__obnetro-assets", site.Root })
            Assert.Equal(HttpStatusCode.NotFound, (await site.Http.GetAsync($"/obnetro-asset-thumbnail/{bad}")).StatusCode);
    }

    [Fact]
    public async Task Preview_renders_html_by_asset_type_and_redirects_otherwise()
    {
        // Asking for text/html makes the preview render markup by asset type. A video gets a video
        // tag on the download URL, an image gets an img on its CDN URL, and other media gets an
        // img with an empty src.
        async Task<string> Html(string name)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, $"/episerver/cms/preview/{await site.Link(site.Root, name)}");
            request.Headers.Accept.ParseAdd("text/html");
            return await (await site.Http.SendAsync(request)).Content.ReadAsStringAsync();
        }
        Assert.Contains("<video controls style=\"max-width: 800px;\"><source src=\"https://cloud.obnetro.net/download/ext-launch\">", await Html("Launch.mp4"));
        Assert.Contains("<img src=\"https://cloud.obnetro.net/content/ext-beach/jpeg/beach.jpg\"", await Html("Beach.jpg"));
        Assert.Contains("<img src=\"\"", await Html("Brochure.pdf"));

        // Without the text/html Accept header, the same preview route redirects to the CDN URL
        // instead.
        var redirect = await site.Http.GetAsync($"/episerver/cms/preview/{await site.Link(site.Root, "Beach.jpg")}");
        Assert.Equal("https://cloud.obnetro.net/content/ext-beach/jpeg/beach.jpg", redirect.Headers.Location?.ToString());
    }

    [Fact]
    public async Task Store_models_carry_urls_has_children_and_the_obnetro_capability()
    {
        // Child returns the raw content-structure item. For an asset, thumbnailUrl is the site's
        // thumbnail route, downloadUrl points at the DAM, and hasChildren is false.
        var beach = await site.Child(site.Root, "Beach.jpg");
        var link = beach.GetProperty("contentLink").GetString();
        Assert.Equal(($"/obnetro-asset-thumbnail/{link}", "https://cloud.obnetro.net/download/ext-beach", false),
            (beach.GetProperty("thumbnailUrl").GetString(), beach.GetProperty("downloadUrl").GetString(), beach.GetProperty("hasChildren").GetBoolean()));
        // The publicUrl in contentdata is the download URL, not the CDN address that /link
        // redirects to.
        Assert.Equal("https://cloud.obnetro.net/download/ext-beach", (await site.Get($"/episerver/cms/stores/contentdata/{link}")).GetProperty("publicUrl").GetString());

        var folder = await site.Child(site.Root, "Products");
        Assert.True(folder.GetProperty("hasChildren").GetBoolean());
        // A folder reports children and has no thumbnail, which the JSON gives as null.
        Assert.Equal(JsonValueKind.Null, folder.GetProperty("thumbnailUrl").ValueKind);

        // The library root sits under the site's RootPage. Both the root and an asset carry
        // exactly one capability.
        var root = await site.Child(ContentReference.RootPage.ToString(), "Obnetro Asset Library");
        Assert.Equal(["isObnetroElement"], root.GetProperty("capabilities").EnumerateArray().Select(c => c.GetString()));
        Assert.Equal(["isObnetroElement"], beach.GetProperty("capabilities").EnumerateArray().Select(c => c.GetString()));
    }

    [Fact]
    public async Task Approval_sequences_cannot_be_configured_on_dam_content_only()
    {
        // canConfigure is false for the provider root and a category folder but true for the CMS
        // root page, so the refusal is limited to DAM content.
        async Task<bool> CanConfigure(string link) => (await site.Get($"/episerver/cms/stores/approvaldefinition/{link}")).GetProperty("canConfigure").GetBoolean();
        Assert.False(await CanConfigure(site.Root));
        Assert.False(await CanConfigure(await site.Link(site.Root, "Marketing")));
        Assert.True(await CanConfigure(ContentReference.RootPage.ToString()));
    }

    [Fact]
    public async Task Assets_pane_component_repository_and_widget_files()
    {
        // The assets pane's default group holds exactly one component, the connector's
        // AssetsViewer bound to the obnetro-assets repository; another area gets none.
        var component = (await site.Get("/episerver/shell/stores/component?area=/episerver/cms/assets/defaultgroup")).EnumerateArray().Single();
        Assert.Equal(("obnetro-dam-connector/AssetsViewer", "obnetro-assets"),
            (component.GetProperty("widgetType").GetString(), component.GetProperty("settings").GetProperty("repositoryKey").GetString()));
        Assert.Empty((await site.Get("/episerver/shell/stores/component?area=/episerver/cms/other")).EnumerateArray());

        var repository = await site.Get("/episerver/shell/stores/repository/obnetro-assets");
        // Only the media asset type can be linked from this repository, and its first root is the
        // provider root.
        Assert.Equal(["obnetro.optimizely.damconnector.content.obnetromediaasset"], repository.GetProperty("linkableTypes").EnumerateArray().Select(t => t.GetString()));
        Assert.Equal(site.Root, repository.GetProperty("roots")[0].GetString());

        // module.config maps obnetro-dam-connector, the prefix in the widgetType above, to
        // ClientResources/Scripts. The script served from there builds on the CMS hierarchical
        // asset list.
        Assert.Contains("<add name=\"obnetro-dam-connector\" path=\"ClientResources/Scripts\" />", await site.Http.GetStringAsync("/episerver/Obnetro.Optimizely.DamConnector/module.config"));
        Assert.Contains("epi-cms/asset/HierarchicalList", await site.Http.GetStringAsync("/episerver/Obnetro.Optimizely.DamConnector/ClientResources/Scripts/AssetsViewer.js"));
    }
}
