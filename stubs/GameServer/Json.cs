// The game's server stand-in: JSON as the client reads it (the data classes' fields only, enum names, UTC times).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace GameServer
{
    internal static class Json
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            Converters = { new StringEnumConverter() },
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        public static string Write(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        public static T Read<T>(string text)
        {
            return JsonConvert.DeserializeObject<T>(text, Settings);
        }

        // A deep copy, or a game object built from another shape (e.g. an anonymous object for a private constructor).
        public static T Copy<T>(object value)
        {
            return Read<T>(Write(value));
        }

        // The client's data classes compute some properties from its clock and its managers: only fields travel.
        private sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                if (objectType.Assembly != typeof(PalaceSettingsItem).Assembly)
                {
                    return base.GetSerializableMembers(objectType);
                }
                return base.GetSerializableMembers(objectType).Where(m => m is FieldInfo).ToList();
            }
        }
    }
}
