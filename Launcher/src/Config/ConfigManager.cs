using System;
using System.Collections.Concurrent;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Valvoto.Launcher.Config
{
    /// <summary>
    /// Process-wide configuration store, safe to use from any thread. Values loaded from the INI or
    /// from a server's JSON are kept as text and converted to the asked type when read.
    /// </summary>
    public static class ConfigManager
    {
        private static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// A missing key, or text that does not convert to T, gives defaultValue. Text converts to
        /// numbers and booleans directly and to any other type, such as a list, as JSON.
        /// </summary>
        public static T Get<T>(string key, T defaultValue = default)
        {
            if (!Values.TryGetValue(key, out object value) || value == null)
            {
                return defaultValue;
            }

            if (value is T typed)
            {
                return typed;
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsPrimitive || target == typeof(string))
                {
                    return (T)Convert.ChangeType(value.ToString(), target, CultureInfo.InvariantCulture);
                }

                return JsonConvert.DeserializeObject<T>(value.ToString());
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public static void Set<T>(string key, T value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Keeps each property of a server's JSON object under prefix + name: strings as they are,
        /// any other value as its JSON text.
        /// </summary>
        internal static void SetJson(string prefix, string json)
        {
            foreach (var property in JObject.Parse(json).Properties())
            {
                Set(prefix + property.Name, property.Value.Type == JTokenType.String
                    ? (string)property.Value
                    : property.Value.ToString(Formatting.None));
            }
        }
    }
}
