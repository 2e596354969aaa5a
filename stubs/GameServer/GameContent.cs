// The game's server stand-in: the game's content (src/Content/*.json, copied beside the server) read as plain JSON.
// Each file maps an asset name to { "$type": class, field: value, ... }; a field naming another asset holds its name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    internal sealed class Asset
    {
        public string Name;
        public Type Type;
        public JObject Fields;

        public string Id => (string)Fields["ResourceId"];

        public JToken this[string field] => Fields[field];
    }

    internal sealed class GameContent
    {
        private readonly Dictionary<string, Asset> _byName = new Dictionary<string, Asset>();
        private readonly Dictionary<string, Asset> _byId = new Dictionary<string, Asset>();

        public GameContent(string folder)
        {
            var types = typeof(PalaceSettingsItem).Assembly.GetTypes();
            foreach (var file in Directory.GetFiles(folder, "*.json").OrderBy(f => f))
            {
                foreach (var property in JObject.Parse(File.ReadAllText(file)).Properties())
                {
                    var fields = (JObject)property.Value;
                    var typeName = (string)fields["$type"];
                    var asset = new Asset
                    {
                        Name = property.Name,
                        Type = types.FirstOrDefault(t => t.FullName == typeName) ?? types.FirstOrDefault(t => t.Name == typeName),
                        Fields = fields
                    };
                    _byName[asset.Name] = asset;
                    if (asset.Id != null)
                    {
                        _byId[asset.Id] = asset;
                    }
                }
            }
        }

        // The asset a field names (null for none).
        public Asset Named(JToken name)
        {
            if (name == null || name.Type != JTokenType.String)
            {
                return null;
            }
            Asset asset;
            return _byName.TryGetValue((string)name, out asset) ? asset : null;
        }

        // The asset a field names, by the item's ResourceId (what the client sends).
        public Asset ById(string resourceId)
        {
            Asset asset;
            return resourceId != null && _byId.TryGetValue(resourceId, out asset) ? asset : null;
        }

        // The ResourceId of the asset a field names.
        public string IdOf(JToken name)
        {
            var asset = Named(name);
            return asset == null ? null : asset.Id;
        }

        public IEnumerable<Asset> OfType<T>()
        {
            return _byName.Values.Where(a => a.Type != null && typeof(T).IsAssignableFrom(a.Type));
        }

        // The assets a list field names, in order.
        public List<Asset> List(JToken names)
        {
            return names == null || names.Type != JTokenType.Array
                ? new List<Asset>()
                : names.Select(Named).Where(a => a != null).ToList();
        }

        public Asset PalaceSettings => Named("PalaceSettings");
    }
}
