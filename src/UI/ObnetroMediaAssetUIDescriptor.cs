/*
 * Sets how media assets appear in the editor: as a primary type placed in asset folders, sorted by
 * type identifier, opening in the form edit view with no views disabled.
 */
using System.Collections.Generic;
using EPiServer.Cms.Shell;
using EPiServer.Shell;
using EPiServer.Shell.Services.Rest;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.UI
{
    [UIDescriptorRegistration]
    public class ObnetroMediaAssetUIDescriptor : UIDescriptor<ObnetroMediaAsset>
    {
        public ObnetroMediaAssetUIDescriptor()
        {
            IsPrimaryType = true;
            ContainerTypes = new[]
            {
                typeof(ObnetroAssetFolder)
            };

            SortKey = new SortColumn
            {
                ColumnName = "typeIdentifier"
            };

            DisabledViews = new List<string>(0);
            // Sticky view keeps the view an editor last chose when they move between assets.
            DefaultView = CmsViewNames.FormEditView;
            EnableStickyView = true;
        }

        public bool ActAsAnAsset => true;
    }
}
