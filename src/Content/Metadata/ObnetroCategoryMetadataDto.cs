/*
 * Holds the category data stored as JSON on an identity mapping; Parts is what ObnetroProvider
 * later passes to the client to list that category's contents.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace Obnetro.Optimizely.DamConnector.Content.Metadata
{
    public class ObnetroCategoryMetadataDto
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public List<string> Parts { get; set; }
        public Dictionary<string, JsonElement> Fields { get; set; } = new(StringComparer.InvariantCultureIgnoreCase);
    }
}
