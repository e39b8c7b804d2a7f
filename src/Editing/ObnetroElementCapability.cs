/*
 * Marks DAM content in the edit UI with the capability key "isObnetroElement". Content qualifies
 * when its reference carries the "obnetro-assets" provider name or equals the provider's entry
 * point. The provider is resolved again on each check.
 */
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Core;
using EPiServer.ServiceLocation;

namespace Obnetro.Optimizely.DamConnector.Editing;

[ServiceConfiguration(typeof(IContentCapability))]
internal class ObnetroElementCapability : IContentCapability
{
    private readonly IContentProviderManager _providerManager;

    private ContentProvider Provider => _providerManager.GetProvider("obnetro-assets");

    public ObnetroElementCapability(IContentProviderManager providerManager)
    {
        _providerManager = providerManager;
    }

    /// <inheritdoc />
    public bool IsCapable(IContent content)
    {
        return content.ContentLink.ProviderName == "obnetro-assets" || content.ContentLink.Equals(Provider.EntryPoint);
    }

    /// <inheritdoc />
    public string Key => "isObnetroElement";

    /// <inheritdoc />
    public int SortOrder => 1;
}
