/*
 * Plain holder for the supported locales, a fallback locale and an override locale, set through
 * the constructor without any checks.
 */
using System.Collections.Generic;

public class LocalizationConfig {
    public List<string> supportedLocales;
    public string fallbackLocale;
    public string overrideLocale;

    public LocalizationConfig(List<string> supportedLocales, string fallbackLocale, string overrideLocale) {
        this.supportedLocales = supportedLocales;
        this.fallbackLocale = fallbackLocale;
        this.overrideLocale = overrideLocale;
    }
}
