/*
 * Caching switches and durations for folders and media, both on for 60 minutes by default, plus a
 * 5 minute metadata sync interval.
 */
using System;

namespace Obnetro.Optimizely.DamConnector.Settings
{
    public class ObnetroContentOptions
    {
        public bool IsFolderCachingEnabled { get; set; } = true;

        public TimeSpan FolderCacheDuration { get; set; } = TimeSpan.FromMinutes(60);

        public bool IsMediaCachingEnabled { get; set; } = true;

        public TimeSpan MediaCacheDuration { get; set; } = TimeSpan.FromMinutes(60);

        public TimeSpan MetadataSyncInterval { get; set; } = TimeSpan.FromMinutes(5);
    }
}
