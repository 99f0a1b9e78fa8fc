/*
 * Maps each listed Unity SystemLanguage to two strings: a device locale tag and a three-letter
 * uppercase code. Callers look up a language and read both strings from the DeviceLocaleCodes
 * entry. The table is an instance field, so each NativeCodesHelper builds and holds its own copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class NativeCodesHelper {

    /// <summary>
    /// A language with no entry makes an indexer lookup throw KeyNotFoundException, while
    /// TryGetValue returns false instead. Unknown maps to the same pair as English. Several
    /// languages share a three-letter code: Catalan and Spanish both give ESP, and Chinese,
    /// ChineseSimplified and ChineseTraditional all give CHN, so that code cannot be traced back to
    /// one language. Tags are stored exactly as written, such as cs-cz with a lowercase region, so
    /// any comparison must handle case itself. Every tag here matches LocaleUtils.localePattern;
    /// for example, nb-NO yields nb and NO. readonly only fixes the reference, and the entries can
    /// still be added or replaced.
    /// </summary>
    public readonly Dictionary<SystemLanguage, DeviceLocaleCodes> LANGUAGE_CODES = new Dictionary<SystemLanguage, DeviceLocaleCodes>() {
        { SystemLanguage.Afrikaans, new DeviceLocaleCodes("af-ZA", "ZAF") },
        { SystemLanguage.Arabic, new DeviceLocaleCodes("ar-SA", "SAU") },
        { SystemLanguage.Belarusian, new DeviceLocaleCodes("be-BY", "BLR") },
        { SystemLanguage.Bulgarian, new DeviceLocaleCodes("bg-BG", "BGR") },
        { SystemLanguage.Catalan, new DeviceLocaleCodes("ca-ES", "ESP") },
        { SystemLanguage.Chinese, new DeviceLocaleCodes("zh-CN", "CHN") },
        { SystemLanguage.Czech, new DeviceLocaleCodes("cs-cz", "CZE") },
        { SystemLanguage.Danish, new DeviceLocaleCodes("da-DK", "DNK") },
        { SystemLanguage.Dutch, new DeviceLocaleCodes("nl-NL", "BEL") },
        { SystemLanguage.English, new DeviceLocaleCodes("en-US", "USA") },
        { SystemLanguage.Estonian, new DeviceLocaleCodes("et-EE", "EST") },
        { SystemLanguage.Faroese, new DeviceLocaleCodes("fo-FO", "FRO") },
        { SystemLanguage.Finnish, new DeviceLocaleCodes("fi-FI", "FIN") },
        { SystemLanguage.French, new DeviceLocaleCodes("fr-FR", "FRA") },
        { SystemLanguage.German, new DeviceLocaleCodes("de-DE", "DEU") },
        { SystemLanguage.Greek, new DeviceLocaleCodes("el-GR", "GRC") },
        { SystemLanguage.Hebrew, new DeviceLocaleCodes("iw-IL", "ISR") },
        { SystemLanguage.Hungarian, new DeviceLocaleCodes("hu-HU", "HUN") },
        { SystemLanguage.Icelandic, new DeviceLocaleCodes("is-IS", "ISL") },
        { SystemLanguage.Indonesian, new DeviceLocaleCodes("in-ID", "IDN") },
        { SystemLanguage.Italian, new DeviceLocaleCodes("it-IT", "ITA") },
        { SystemLanguage.Japanese, new DeviceLocaleCodes("ja-JP", "JPN") },
        { SystemLanguage.Korean, new DeviceLocaleCodes("ko-KR", "KOR") },
        { SystemLanguage.Latvian, new DeviceLocaleCodes("lv-LV", "LVA") },
        { SystemLanguage.Lithuanian, new DeviceLocaleCodes("lt-LT", "LTU") },
        { SystemLanguage.Norwegian, new DeviceLocaleCodes("nb-NO", "NOR") },
        { SystemLanguage.Polish, new DeviceLocaleCodes("pl-PL", "POL") },
        { SystemLanguage.Portuguese, new DeviceLocaleCodes("pt-PT", "PRT") },
        { SystemLanguage.Romanian, new DeviceLocaleCodes("ro-RO", "ROU") },
        { SystemLanguage.Russian, new DeviceLocaleCodes("ru-RU", "RUS") },
        { SystemLanguage.SerboCroatian, new DeviceLocaleCodes("sh-SP", "HRV") },
        { SystemLanguage.Slovak, new DeviceLocaleCodes("sk-SK", "SVK") },
        { SystemLanguage.Slovenian, new DeviceLocaleCodes("sl-SI", "SVN") },
        { SystemLanguage.Spanish, new DeviceLocaleCodes("es-ES", "ESP") },
        { SystemLanguage.Swedish, new DeviceLocaleCodes("sv-SE", "SWE") },
        { SystemLanguage.Thai, new DeviceLocaleCodes("th-TH", "THA") },
        { SystemLanguage.Turkish, new DeviceLocaleCodes("tr-TR", "TUR") },
        { SystemLanguage.Ukrainian, new DeviceLocaleCodes("uk-UA", "UKR") },
        { SystemLanguage.Vietnamese, new DeviceLocaleCodes("vi-VN", "VNM") },
        { SystemLanguage.ChineseSimplified, new DeviceLocaleCodes("zh-Hans-CN", "CHN") },
        { SystemLanguage.ChineseTraditional, new DeviceLocaleCodes("zh-Hant-CN", "CHN") },
        { SystemLanguage.Unknown, new DeviceLocaleCodes("en-US", "USA") },
    };

    /// <summary>
    /// Both fields are public and writable, so changing one entry affects every later lookup of
    /// that language on the same helper.
    /// </summary>
    public class DeviceLocaleCodes {
        public string deviceLocaleCode, displayStringCode;

        public DeviceLocaleCodes(string m_deviceLocaleCode, string m_displayStringCode) {
            deviceLocaleCode = m_deviceLocaleCode;
            displayStringCode = m_displayStringCode;
        }
    }
}
