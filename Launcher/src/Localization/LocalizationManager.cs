using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Valvoto.Launcher.Localization
{
    /// <summary>
    /// One shipped language: its code, its own name and its texts by key.
    /// </summary>
    public sealed class LanguageResource
    {
        public LanguageResource(string code, string name, Dictionary<string, string> texts)
        {
            Code = code;
            Name = name;
            Texts = texts;
        }

        public string Code { get; }

        public string Name { get; }

        public Dictionary<string, string> Texts { get; }
    }

    /// <summary>
    /// Holds the languages shipped in the launcher (one JSON file each, embedded) and the one in
    /// use, which starts as KO.
    /// </summary>
    public sealed class LocalizationManager
    {
        private const string ResourcePrefix = "Valvoto.Launcher.Localization.Languages.";
        private const string DefaultCode = "KO";

        private readonly List<LanguageResource> _resources;
        private LanguageResource _current;

        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private LocalizationManager()
        {
            var assembly = typeof(LocalizationManager).Assembly;
            _resources = assembly.GetManifestResourceNames()
                .Where(name => name.StartsWith(ResourcePrefix))
                .Select(name =>
                {
                    using var reader = new StreamReader(assembly.GetManifestResourceStream(name)!);
                    var texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd())!;
                    return new LanguageResource(Path.GetFileNameWithoutExtension(name.Substring(ResourcePrefix.Length)), texts["LANGUAGE_NAME"], texts);
                })
                .ToList();
            _current = Find(DefaultCode)!;
        }

        public List<LanguageResource> ListResources()
        {
            return _resources;
        }

        /// <summary>
        /// A code that is not shipped leaves the current language in place.
        /// </summary>
        public void ChangeLanguage(string code)
        {
            _current = Find(code) ?? _current;
        }

        /// <summary>
        /// The texts of that language, or of the current one when the code is not shipped.
        /// </summary>
        public Dictionary<string, string> GetResourcesDictionary(string code)
        {
            return (Find(code) ?? _current).Texts;
        }

        /// <summary>
        /// The current language's text for the key; a key it lacks comes back as itself.
        /// </summary>
        public string GetMessage(string key)
        {
            return _current.Texts.TryGetValue(key, out string text) ? text : key;
        }

        private LanguageResource? Find(string code)
        {
            return _resources.FirstOrDefault(resource => resource.Code == code);
        }
    }
}
