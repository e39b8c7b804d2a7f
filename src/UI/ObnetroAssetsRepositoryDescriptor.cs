/*
 * Describes the asset repository to the CMS editing interface: its key and name, where its tree
 * starts, which types it contains, navigates and links to, and that it uses the media view.
 */
using System;
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.Cms.Shell.UI.CompositeViews.Internal;
using EPiServer.Shell;
using Obnetro.Optimizely.DamConnector.Content;
using EPiServer.ServiceLocation;

namespace Obnetro.Optimizely.DamConnector.UI
{

    [ServiceConfiguration(typeof(IContentRepositoryDescriptor))]
    public class ObnetroAssetsRepositoryDescriptor : ContentRepositoryDescriptorBase
    {
        protected Injected<IContentProviderManager> ContentProviderManager { get; set; }
        public override string Key => "obnetro-assets";

        public override string Name => "Obnetro Assets";

        /// <summary>
        /// The root is looked up from the provider registered as "obnetro-assets" each time Roots
        /// is read, so that provider must already be in the provider map.
        /// </summary>
        public override IEnumerable<ContentReference> Roots => new[] { ContentProviderManager.Service.GetProvider("obnetro-assets").EntryPoint };

        public override IEnumerable<Type> ContainedTypes => new[] { typeof(ObnetroAssetFolder), typeof(ObnetroMediaAsset) };

        public override IEnumerable<Type> MainNavigationTypes => new[] { typeof(ObnetroAssetFolder) };

        public override IEnumerable<Type> LinkableTypes => new[] { typeof(ObnetroMediaAsset) };

        public override IEnumerable<Type> CreatableTypes => null;

        public override string SearchArea => String.Empty;

        public override IEnumerable<string> MainViews => new[] { MediaView.ViewName };
    }
}
