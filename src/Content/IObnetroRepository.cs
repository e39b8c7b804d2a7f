/*
 * Declares how Obnetro categories and assets get identity mappings, created on demand, plus an
 * asset metadata refresh that never creates a mapping.
 */
using EPiServer.DataAbstraction;
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.DamConnector.Content
{
    public interface IObnetroRepository
    {
        MappedIdentity GetOrCreateMappedIdentity(ObnetroCategory obnetroCategory);
        MappedIdentity GetOrCreateMappedIdentity(ObnetroAsset obnetroAsset);
        bool UpdateMappedIdentityIfExists(ObnetroAsset obnetroAsset);
    }
}
