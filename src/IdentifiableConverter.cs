/*
 * Writes an IdentifiableScriptable as its ResourceId string and, on reading, turns that string
 * back into the item of the requested type held by the game's databases. Reading depends on a
 * static index shared by all converter instances: Find builds it lazily by walking, through
 * CollectFields and Collect, every field reachable from the current UniformItemDatabase.Instance,
 * and files each item under its ResourceId. The index is rebuilt when the database instance
 * changes, and once more whenever a lookup misses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Json form of an item reference: the item's ResourceId.
/// Reading gives back the item the game's databases hold (everything reachable from UniformItemDatabase).
/// </summary>
public class IdentifiableConverter : JsonConverter
{
    /// <summary>
    /// Database the index was built from; when Instance is a different object, Find throws the
    /// index away and walks again.
    /// </summary>
    private static UniformItemDatabase _indexedDatabase;
    /// <summary>
    /// A list per id, because several items can share a ResourceId; Find returns the first live one
    /// that is an instance of the requested type.
    /// </summary>
    private static Dictionary<string, List<IdentifiableScriptable>> _itemsById;

    public override bool CanConvert(Type objectType)
    {
        return typeof(IdentifiableScriptable).IsAssignableFrom(objectType);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        writer.WriteValue(((IdentifiableScriptable) value).ResourceId);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }
        // Only a string id or a json null is accepted; a number or an object fails the whole
        // deserialization.
        if (reader.TokenType != JsonToken.String)
        {
            throw new JsonSerializationException("Expected resource id string for " + objectType + ", got " + reader.TokenType);
        }

        var resourceId = (string) reader.Value;
        var database = UniformItemDatabase.Instance;
        var item = Find(database, resourceId, objectType);
        if (item == null)
        {
            // databases could have been filled since the index was built
            _itemsById = null;
            item = Find(database, resourceId, objectType);
        }
        if (item == null)
        {
            // An id that is still missing after the rebuild is logged and read as null, so the
            // rest of the json still loads.
            Debug.LogError("No " + objectType + " id " + resourceId + " found in item databases");
        }
        return item;
    }

    private static IdentifiableScriptable Find(UniformItemDatabase database, string resourceId, Type objectType)
    {
        if (_itemsById == null || _indexedDatabase != database)
        {
            _indexedDatabase = database;
            _itemsById = new Dictionary<string, List<IdentifiableScriptable>>();
            if (database != null)
            {
                // The visited set lets each object be entered once, which ends the walk on cycles
                // such as an item that points back to its database.
                CollectFields(database, database.GetType(), new HashSet<object>(ReferenceEqualityComparer.Instance));
            }
        }

        List<IdentifiableScriptable> items;
        if (!_itemsById.TryGetValue(resourceId, out items))
        {
            return null;
        }
        foreach (var item in items)
        {
            // An item with the right id but the wrong type is passed over, so the search goes on
            // to the next item filed under that id.
            if (item != null && objectType.IsInstanceOfType(item))
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// Walks databases, items, their lists and serializable helper classes (not into scene objects or prefabs)
    /// </summary>
    private static void Collect(object value, HashSet<object> visited)
    {
        // A string would otherwise be walked as a list of chars; GameObjects, components and other
        // non-ScriptableObject Unity objects are not entered.
        if (value == null || value is string || value is UnityEngine.Object && !(value is ScriptableObject))
        {
            return;
        }

        var type = value.GetType();
        // Value types are dropped here, so fields inside structs are never read.
        if (type.IsValueType)
        {
            return;
        }

        // A collection is walked element by element and is not added to visited, and its own
        // fields are not read.
        if (value is IEnumerable list)
        {
            foreach (var element in list)
            {
                Collect(element, visited);
            }
            return;
        }

        if (value is ScriptableObject asset)
        {
            // Unity's overloaded == makes a destroyed asset equal null even though the reference
            // is set, so destroyed assets are skipped.
            if (asset == null)
            {
                return;
            }
        }
        else if (type.Assembly != typeof(IdentifiableScriptable).Assembly)
        {
            // A plain object is walked only when its type comes from the same assembly as
            // IdentifiableScriptable, which keeps the walk out of engine and library types.
            return;
        }

        if (!visited.Add(value))
        {
            return;
        }

        var item = value as IdentifiableScriptable;
        // An item without a ResourceId is not indexed, but its fields are still walked.
        if (item != null && item.ResourceId != null)
        {
            List<IdentifiableScriptable> items;
            if (!_itemsById.TryGetValue(item.ResourceId, out items))
            {
                items = new List<IdentifiableScriptable>();
                _itemsById.Add(item.ResourceId, items);
            }
            items.Add(item);
        }

        CollectFields(value, type, visited);
    }

    private static void CollectFields(object owner, Type type, HashSet<object> visited)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        // DeclaredOnly with NonPublic returns only the private fields declared on t itself, so the
        // base types are visited one by one; the loop stops at the first base from another
        // assembly, such as ScriptableObject.
        for (var t = type; t != null && t.Assembly == typeof(IdentifiableScriptable).Assembly; t = t.BaseType)
        {
            foreach (var field in t.GetFields(flags))
            {
                Collect(field.GetValue(owner), visited);
            }
        }
    }
}
