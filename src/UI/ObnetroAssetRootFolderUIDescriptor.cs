/*
 * Gives the library's root folder the same standard folder icon as ordinary asset folders in the
 * editor.
 */
using EPiServer.Shell;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.UI
{
    [UIDescriptorRegistration]
    internal class ObnetroAssetRootFolderUIDescriptor : UIDescriptor<ObnetroAssetRootFolder>
    {
        public ObnetroAssetRootFolderUIDescriptor() : base("epi-iconObjectFolder")
        {
        }
    }
}
