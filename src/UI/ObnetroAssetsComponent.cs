/*
 * Adds an "Obnetro Assets" panel to the default assets group of the CMS editor, backed by a
 * client-side viewer module.
 */
using EPiServer.Shell.ViewComposition;

namespace Obnetro.Optimizely.DamConnector.UI
{
    [Component]
    public class ObnetroAssetsComponent : ComponentDefinitionBase
    {
        public ObnetroAssetsComponent()
            : base("obnetro-dam-connector/AssetsViewer")
        {
            Categories = new[] { "content", "commerce", "cms" };
            Title = "Obnetro Assets";
            Description = "Connects to Obnetro for displaying category tree and assets";
            SortOrder = 101;
            PlugInAreas = new[] { "/episerver/cms/assets/defaultgroup" };

            // repositoryKey uses the same "obnetro-assets" value as the repository descriptor's
            // Key and the provider name.
            Settings.Add(new Setting("repositoryKey", "obnetro-assets"));
        }
    }
}
