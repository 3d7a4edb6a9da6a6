/*
 * Lists the languages offered as pairs of key and native display name, and tests whether a key is
 * Arabic.
 */
using System.Collections.Generic;
using static TALDEVAN.Models.GenericModel;

namespace TALDEVAN
{
    /// <summary>
    /// Both the culture list available and RTL one
    /// </summary>
    public static class Language
    {
        /// <summary>
        /// Exact, case-sensitive match, so "AR" or a regional tag such as "ar-SA" returns false.
        /// </summary>
        public static bool IsArabic(string languageKey) => languageKey == "ar";

        /// <summary>
        /// Keys are two-letter codes except zh-Hant and pt-BR, which carry a script or region. The
        /// Arabic value ends with a left-to-right mark character, so comparing it with plain text
        /// will not match. The list is a public mutable static field shared by all readers.
        /// </summary>
        public static List<KeyValue> AvailableLanguages = new List<KeyValue>()
        {
            new KeyValue() { Key = "ar", Value = "العَرَبِيَّة\u200E", },
            new KeyValue() { Key = "ms", Value = "Bahasa Malaysia", },
            new KeyValue() { Key = "bs", Value = "Bosanski", },
            new KeyValue() { Key = "cs", Value = "Čeština", },
            new KeyValue() { Key = "zh", Value = "简体中文", },
            new KeyValue() { Key = "zh-Hant", Value = "繁體中文", },
            new KeyValue() { Key = "de", Value = "Deutsch", },
            new KeyValue() { Key = "en", Value = "English", },
            new KeyValue() { Key = "es", Value = "Español", },
            new KeyValue() { Key = "fr", Value = "Français", },
            new KeyValue() { Key = "hr", Value = "Hrvatski", },
            new KeyValue() { Key = "ja", Value = "日本語", },
            new KeyValue() { Key = "ko", Value = "한국의", },
            new KeyValue() { Key = "hu", Value = "Magyar", },
            new KeyValue() { Key = "pl", Value = "Polskie", },
            new KeyValue() { Key = "pt", Value = "Português", },
            new KeyValue() { Key = "pt-BR", Value = "Português do Brasil", },
            new KeyValue() { Key = "ru", Value = "Pусский", },
            new KeyValue() { Key = "fi", Value = "Suomi", },
            new KeyValue() { Key = "sr", Value = "Srpski", },
            new KeyValue() { Key = "sv", Value = "Svenska", },
            new KeyValue() { Key = "th", Value = "ไทย", },
            new KeyValue() { Key = "vi", Value = "tiếng Việt", },
            new KeyValue() { Key = "tr", Value = "Türkçe", },
        };
    }
}
