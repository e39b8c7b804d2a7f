/*
 * Tests the connector's IObnetroClient against the ApiServer that SiteFixture starts. The client
 * and the metadata serializer are resolved from the running site's container, so they carry its
 * configured base address. Categories and assets go through a serialize-then-deserialize round
 * trip before the asserts. Each check therefore covers both the client's parsing and the
 * serializer's mapping.
 */
using Microsoft.Extensions.DependencyInjection;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Xunit;

namespace Obnetro.Optimizely.DamConnector.Tests;

// The connector's API client against the API stand-in, read as the connector reads it.
[Collection("site")]
public class ApiClientTests(SiteFixture site)
{
    private readonly IObnetroClient _client = site.Site.Services.GetRequiredService<IObnetroClient>();
    private readonly IObnetroMetadataSerializer _serializer = site.Site.Services.GetRequiredService<IObnetroMetadataSerializer>();
    private const string Expand = "thumbnails,file_properties,security";

    [Fact]
    public async Task Subcategories_of_a_category_path()
    {
        var categories = await _client.GetCategories(["Marketing"]);

        // The server builds parts by splitting the category path on '/', so Marketing/Campaigns
        // gives the two-element list asserted next.
        var campaigns = _serializer.DeserializeCategoryMetadata(_serializer.SerializeCategoryMetadata(Assert.Single(categories)));
        Assert.Equal(("Campaigns", "Marketing/Campaigns"), (campaigns.Name, campaigns.Path));
        Assert.Equal(["Marketing", "Campaigns"], campaigns.Parts);
        Assert.Equal(["Marketing", "Products"], (await _client.GetCategories(null)).Select(c => c.Name));
    }

    [Fact]
    public async Task Search_by_category_text_offset_and_limit()
    {
        // "TEA" finds Teaser.png because the server compares the text with each filename ignoring
        // case. The full Expand list keeps the file properties and thumbnails that the following
        // asserts read.
        var inCategory = await _client.GetAssets(["Marketing", "Campaigns"], Expand, "TEA", 0);
        var teaser = _serializer.DeserializeAssetMetadata(_serializer.SerializeAssetMetadata(Assert.Single(inCategory.Items)));
        Assert.Equal(("Teaser.png", "ext-teaser", "image", 800d), (teaser.Filename, teaser.ExternalId, teaser.FileProperties.FormatType, teaser.FileProperties.ImageProperties.Width));
        Assert.Equal(new DateTime(2099, 1, 1), teaser.ReleaseDate?.Date);
        Assert.EndsWith("ext-teaser/125px.jpg", teaser.ThumbnailLink);

        // With only file_properties expanded, the server strips thumbnails from each item, hence
        // the null ThumbnailLink. TotalCount counts all four matches, not the two returned, which
        // are the second and third assets in scroll order.
        var page = await _client.GetAssets(null, "file_properties", "", 1, 2);
        Assert.Equal(4, page.TotalCount);
        Assert.Equal(["Launch.mp4", "Brochure.pdf"], page.Items.Select(a => a.Filename));
        Assert.Null(_serializer.MapToAssetMetadataDto(page.Items[0]).ThumbnailLink);
    }

    [Fact]
    public async Task Scroll_through_all_assets()
    {
        var names = new List<string>();
        // With four assets and a limit of 3, the first call returns three items and a scroll id
        // for offset 3. The second call returns Teaser.png and the third returns nothing, ending
        // the loop.
        var response = await _client.GetInitialScrollAssets(Expand, 3);
        while (response.Items.Count > 0)
        {
            Assert.True(int.TryParse(response.ScrollTimeout, out _));
            names.AddRange(response.Items.Select(a => _serializer.MapToAssetMetadataDto(a).Filename));
            response = await _client.GetAssetsByScrolling(response.ScrollId, Expand, 3);
        }

        Assert.Equal(["Beach.jpg", "Launch.mp4", "Brochure.pdf", "Teaser.png"], names);
    }
}
