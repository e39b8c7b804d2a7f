/*
 * Replaces the CMS approval service so that approval sequences cannot be configured for DAM
 * content. A reference is refused if it carries the "obnetro-assets" provider name or equals that
 * provider's entry point. Every other reference defers to the base service.
 */
using EPiServer;
using EPiServer.Approvals;
using EPiServer.Cms.Shell.Service.Internal;
using EPiServer.Cms.Shell.UI.Rest.Approvals.Internal;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Notification;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;

namespace Obnetro.Optimizely.DamConnector.Editing;

public class ObnetroApprovalService : ApprovalService
{
    private readonly IContentProviderManager _providerManager;

    /// <summary>
    /// The provider is looked up on each access instead of being cached in a field.
    /// </summary>
    private ContentProvider Provider => _providerManager.GetProvider("obnetro-assets");

    public ObnetroApprovalService(IApprovalDefinitionRepository approvalDefinitionRepository,
        IApprovalDefinitionVersionRepository approvalDefinitionVersionRepository, QueryableNotificationUserService userService,
        ContentLoaderService contentLoaderService, IApprovalRepository approvalRepository, IApprovalEngine approvalEngine,
        ServiceAccessor<SiteDefinition> siteDefinition, SecurityEntityProvider securityEntityProvider,
        IContentProviderManager providerManager)
        : base(approvalDefinitionRepository, approvalDefinitionVersionRepository, userService, contentLoaderService, approvalRepository, approvalEngine, siteDefinition, securityEntityProvider)
    {
        _providerManager = providerManager;
    }

    /// <inheritdoc />
    public override bool CanConfigureDefinition(ContentReference contentLink)
    {
        // The provider-name test runs first, so the provider is resolved only for non-DAM
        // references. Checking the entry point separately also excludes the DAM root even if its
        // reference is not tagged with the provider name.
        if (contentLink.ProviderName == "obnetro-assets" || contentLink.Equals(Provider.EntryPoint))
        {
            return false;
        }

        return base.CanConfigureDefinition(contentLink);
    }
}
