/*
 * Shows asset folders in the CMS editing interface with the standard folder icon.
 */
using EPiServer.Shell;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.UI;

[UIDescriptorRegistration]
public class ObnetroAssetFolderUIDescriptor : UIDescriptor<ObnetroAssetFolder>
{
    public ObnetroAssetFolderUIDescriptor() : base("epi-iconObjectFolder")
    {
    }
}
