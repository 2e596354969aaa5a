/*
 * Builds every content asset in two passes. The first creates an empty instance of each named type
 * and registers it. The second populates each instance from its JSON, so a field can name an asset
 * from any file, in any order, even itself. Populate goes through UnityFields, which picks fields
 * with Kit.IsSerialized and hands engine-object fields to ByName. Load must run before Get, All or
 * First. Prefab builders should already be registered, since ByName builds a named prefab on first
 * mention and an unknown name gets an empty one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LastHero.Start
{
    // Loads the game's ScriptableObject assets from src/Content/*.json, as Unity loads them from asset files.
    // Each file maps an asset name to { "$type": class name, serialized field: value, ... }.
    // A field holding a ScriptableObject names the asset; a GameObject or component field names a prefab (Prefabs);
    // other art (sprites, clips, materials) gets a blank placeholder.
    public static class Content
    {
        static readonly Dictionary<string, ScriptableObject> Assets = new Dictionary<string, ScriptableObject>();

        public static string Folder = Path.Combine(AppContext.BaseDirectory, "Content");

        public static void Load()
        {
            Assets.Clear();
            // Sorting fixes the file order; each file is parsed once and its JObject is reused by
            // both passes.
            var files = Directory.GetFiles(Folder, "*.json").OrderBy(f => f)
                .Select(f => JObject.Parse(File.ReadAllText(f))).ToList();
            var game = typeof(GameManager).Assembly;
            foreach (var asset in files.SelectMany(f => f.Properties()))
            {
                var typeName = (string)asset.Value["$type"];
                // Matches either the full or the simple type name; if two types share a simple
                // name, the first one found is used.
                var type = game.GetTypes().FirstOrDefault(t => t.FullName == typeName || t.Name == typeName)
                           ?? throw new InvalidDataException("Unknown asset type " + typeName + " of " + asset.Name);
                // Passing true allows a non-public parameterless constructor.
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = asset.Name;
                // A name repeated in another file throws here, since Dictionary.Add rejects
                // duplicate keys.
                Assets.Add(asset.Name, so);
            }

            // With metadata ignored, $type is read as an ordinary property that matches no field,
            // so it is skipped and never used to choose a type.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings
            {
                ContractResolver = new UnityFields(),
                MetadataPropertyHandling = MetadataPropertyHandling.Ignore
            });
            foreach (var asset in files.SelectMany(f => f.Properties()))
            {
                using (var reader = asset.Value.CreateReader())
                {
                    // Fills the instance already in Assets rather than creating one, so references
                    // resolved to it in this pass stay valid.
                    serializer.Populate(reader, Assets[asset.Name]);
                }
            }
        }

        public static T Get<T>(string name) where T : ScriptableObject
        {
            if (!Assets.TryGetValue(name, out var asset))
            {
                // Throws InvalidCastException below if the asset exists but is not a T.
                throw new KeyNotFoundException("No content asset named " + name);
            }
            return (T)asset;
        }

        public static IEnumerable<T> All<T>()
        {
            return Assets.Values.OfType<T>();
        }

        public static ScriptableObject First(Type type)
        {
            // Matches the type or any subclass, and returns null when none is loaded.
            return Assets.Values.FirstOrDefault(type.IsInstanceOfType);
        }

        // Unity's serialization rules: public and [SerializeField] fields, no properties; engine objects by name.
        class UnityFields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                // Stops below UnityEngine.Object and collects each level's declared fields, so
                // private fields of base classes are found too.
                for (var t = objectType; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                {
                    members.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(Kit.IsSerialized));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                // Forced readable and writable so private [SerializeField] fields get set; the
                // JSON key is exactly the field name.
                property.Readable = property.Writable = true;
                property.PropertyName = member.Name;
                return property;
            }

            // Unity makes a serialized object with its parameterless constructor and sets the fields; a [JsonConstructor]
            // of the game's (e.g. ResourceReward's, which looks the item up in the running game) is for server JSON only.
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                // The creator is dropped only when a parameterless constructor exists; otherwise
                // the [JsonConstructor] still builds the object.
                if (contract.OverrideCreator != null && objectType.GetConstructor(Type.EmptyTypes) != null)
                {
                    contract.OverrideCreator = null;
                    contract.CreatorParameters.Clear();
                }
                return contract;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                var contract = base.CreateContract(objectType);
                // Any engine object, including a ScriptableObject held in a field, is read as a
                // name by ByName rather than as a nested object.
                if (typeof(Object).IsAssignableFrom(objectType))
                {
                    contract.Converter = new ByName();
                }
                return contract;
            }
        }

        class ByName : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return typeof(Object).IsAssignableFrom(objectType);
            }

            public override object ReadJson(JsonReader reader, Type type, object existing, JsonSerializer serializer)
            {
                // The value must be a string or a JSON null; null leaves the field empty.
                var name = (string)reader.Value;
                if (name == null)
                {
                    return null;
                }
                // Checked in order: content asset, then GameObject prefab, then a component on the
                // prefab.
                if (typeof(ScriptableObject).IsAssignableFrom(type))
                {
                    return Assets.TryGetValue(name, out var asset) ? asset
                        : throw new InvalidDataException("No content asset named " + name);
                }
                if (type == typeof(GameObject))
                {
                    return Prefabs.Get(name);
                }
                if (typeof(Component).IsAssignableFrom(type))
                {
                    // A prefab lacking that component yields a null field.
                    return Prefabs.Get(name).GetComponent(type);
                }
                // Anything else, such as a Sprite or AudioClip, becomes a new blank object named
                // after the value, a separate one for each mention.
                return Kit.Placeholder(type, name);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                // Content is only ever read, never written back.
                throw new NotSupportedException();
            }
        }
    }
}
