/*
 * Root connector settings: API and content option groups, an assets category and a brand URL.
 */
namespace Obnetro.Optimizely.DamConnector.Settings
{
    public class ObnetroOptions
    {
        public ObnetroApiOptions Api { get; set; }

        public ObnetroContentOptions Content { get; set; }

        public string AssetsCategory { get; set; }

        public string BrandUrl { get; set; } = "https://cloud.obnetro.net";
    }
}
