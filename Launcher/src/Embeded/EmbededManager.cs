using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace Valvoto.Launcher.Embeded
{
    public enum EnumEmbededType
    {
        /// <summary>
        /// Addresses opened when the configuration cannot be had: executable name to address,
        /// with a "default" entry.
        /// </summary>
        FallBackURL,
    }

    /// <summary>
    /// Reads the tables shipped inside the launcher, one JSON resource per type.
    /// </summary>
    public sealed class EmbededManager
    {
        public static EmbededManager Instance { get; } = new EmbededManager();

        /// <summary>
        /// The table of that type from the assembly (the launcher's when null). The given default
        /// address stands in for a "default" entry that the table lacks.
        /// </summary>
        public Dictionary<string, string> LoadEmbeddedResources(EnumEmbededType type, Assembly? assembly, string defaultAddress)
        {
            assembly ??= typeof(EmbededManager).Assembly;
            using var stream = assembly.GetManifestResourceStream("Valvoto.Launcher.Embeded." + type + ".json")!;
            using var reader = new StreamReader(stream);
            var table = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())!;
            table.TryAdd("default", defaultAddress);
            return table;
        }
    }
}
