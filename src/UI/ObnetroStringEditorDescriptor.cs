/*
 * Targets string properties with the "obnetro-string" hint. When the property's container type is
 * string, it sets the editor width to 500 pixels, then hands off to the base class.
 */
using System;
using System.Collections.Generic;
using EPiServer.Shell.ObjectEditing;
using EPiServer.Shell.ObjectEditing.EditorDescriptors;

namespace Obnetro.Optimizely.DamConnector.UI;

[EditorDescriptorRegistration(TargetType = typeof(string), UIHint = "obnetro-string")]
public class ObnetroStringEditorDescriptor : EditorDescriptor
{
    public override void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
    {
        if (metadata.ContainerType == typeof(string))
        {
            metadata.EditorConfiguration.Add("style", "width: 500px");
        }
        base.ModifyMetadata(metadata, attributes);
    }
}
