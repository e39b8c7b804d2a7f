/*
 * Tells the edit UI tree which DAM items can be expanded without asking the DAM. The evaluator
 * handles only media assets and asset folders. Folders always report children and assets never do,
 * regardless of the requested type identifiers or language setting.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.Editing;

[ServiceConfiguration(typeof(IHasChildrenEvaluator))]
public class ObnetroHasChildrenEvaluator : IHasChildrenEvaluator
{
    public bool CanExecute(IContent content, IModelTransformContext context)
    {
        return content is ObnetroMediaAsset || content is ObnetroAssetFolder;
    }

    public bool Execute(IContent content, IEnumerable<string> typeIdentifiers, bool allLanguages, IModelTransformContext context)
    {
        return content is ObnetroAssetFolder;
    }

    /// <inheritdoc />
    public int Rank => 1000;
}
