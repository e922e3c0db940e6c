// Stand-in for Jotunn's localization API (modding library): translations kept per language, looked up in the
// selected language, then English, then Valheim's own words.
using System;
using System.Collections.Generic;
using Jotunn.Entities;

namespace Jotunn.Entities
{
    public partial class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _translations = new(StringComparer.OrdinalIgnoreCase);

        public void AddTranslation(ref string language, Dictionary<string, string> localization)
        {
            if (!_translations.TryGetValue(language, out Dictionary<string, string> table))
                _translations[language] = table = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> pair in localization)
            {
                table[Managers.LocalizationManager.Key(pair.Key)] = pair.Value;
                global::Localization.instance.AddWord(Managers.LocalizationManager.Key(pair.Key), language, pair.Value);
            }
        }

        internal bool TryTranslate(string language, string key, out string text)
        {
            text = null;
            return language != null && _translations.TryGetValue(language, out Dictionary<string, string> table) && table.TryGetValue(key, out text);
        }
    }
}

namespace Jotunn.Managers
{
    public partial class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => _localization;

        public string TryTranslate(string word)
        {
            if (string.IsNullOrEmpty(word)) return word;
            string key = Key(word);
            string language = global::Localization.instance != null ? global::Localization.instance.GetSelectedLanguage() : null;
            if (_localization.TryTranslate(language, key, out string text) || _localization.TryTranslate("English", key, out text)) return text;
            // Valheim's Localize gives back the word itself when it does not know it.
            return global::Localization.instance != null ? global::Localization.instance.Localize(word) : word;
        }

        // Tokens are kept without their leading '$', so "$key" and "key" name the same text.
        internal static string Key(string token) => token.StartsWith('$') ? token.Substring(1) : token;
    }
}
