/*
 * API settings: bearer token, base address and expand list, the last two with defaults.
 */
namespace Obnetro.Optimizely.DamConnector.Settings
{
    public class ObnetroApiOptions
    {
        public string Token { get; set; }

        public string BaseApiAddress { get; set; } = "https://api.widencollective.com";

        public string Expand { get; set; } = "thumbnails,file_properties,security";
    }
}
