/*
 * Maps between the Language enum, locale strings such as "en-US", display names and CultureInfo
 * objects. It also filters languages by a supported list set at run time. LocaleLanguages is the
 * one table that ToLocale, GetLanguage and GetCultureInfo all search linearly.
 * UpdateSupportedLanguages sets the shared static list that IsDisabled and GetEnabledLanguages
 * read; until it is called, every language counts as enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Assets.Core.Model.Common.Settings
{
  public static class LanguageHelper
  {
    /// <summary>
    /// Null until UpdateSupportedLanguages runs. The caller's list reference is kept, so later
    /// changes to that list show up here.
    /// </summary>
    private static List<int> _supportedLanguages;

    private static readonly Dictionary<string, int> LocaleLanguages = new Dictionary<string, int>
      {
        {"", 0},
        {"en-US", (int) Language.English},
        {"ru-RU", (int) Language.Russian},
        {"de-DE", (int) Language.German},
        {"fr-FR", (int) Language.French},
        {"es-ES", (int) Language.Spanish},
        {"it-IT", (int) Language.Italian},
        {"pt-PT", (int) Language.Portuguese},
        {"zh-CN", (int) Language.Chinese},
        {"ko-KR", (int) Language.Korean},
        {"ja-JP", (int) Language.Japanese},
        {"el-GR", (int) Language.Chinese2},
        {"vi-VN", (int) Language.Japanese2},
      };

    /// <summary>
    /// Fixed order used wherever languages are listed; GetEnabledLanguages keeps this order.
    /// </summary>
    public static readonly Language[] Languages =
      new []
      {
        Language.English,
        Language.Russian,
        Language.German,
        Language.French,
        Language.Spanish,
        Language.Italian,
        Language.Portuguese,
        Language.Chinese,
        Language.Korean,
        Language.Japanese,
        Language.Chinese2,
        Language.Japanese2,
      };

    public static readonly Dictionary<int, string> LanguagesLocalizedNames =
      new Dictionary<int, string>
      {
        {(int) Language.English, "English"},
        {(int) Language.German, "Deutsch"},
        {(int) Language.Spanish, "Español"},
        {(int) Language.French, "Français"},
        {(int) Language.Italian, "Italiano"},
        {(int) Language.Russian, "Русский"},
        {(int) Language.Portuguese, "Português"},
        {(int) Language.Chinese, "中文"},
        {(int) Language.Korean, "한국어"},
        {(int) Language.Japanese, "日本語"},
        {(int) Language.Chinese2, "漢語"},
        {(int) Language.Japanese2, "Japanese"},
      };

    public static string InvariantLocale
    {
      get { return "en-US"; }
    }

    public static IEnumerable<Language> GetEnabledLanguages()
    {
      return Languages.Where(language => !IsDisabled(language));
    }

    public static bool IsDisabled(this Language lg)
    {
      // A null list disables nothing; otherwise a language is disabled when its int value is
      // absent from the list.
      return _supportedLanguages != null && !_supportedLanguages.Contains((int) lg);
    }

    public static string ToLocale(this Language lang)
    {
      // Returns the first key whose value matches; a language absent from the table yields null,
      // the default pair's key.
      return LocaleLanguages.FirstOrDefault(pair => pair.Value == (int) lang).Key;
    }

    public static Language GetLanguage(string locale)
    {
      // Keys match exactly and case-sensitively, so "en-us" misses "en-US"; a miss casts the
      // default value 0 to Language.
      return (Language) LocaleLanguages.FirstOrDefault(pair => pair.Key == locale).Value;
    }

    public static CultureInfo GetCultureInfo(string localeName)
    {
      // Only the first two letters count: "ru_RU" becomes "ru", matches "ru-RU" and returns that
      // culture, while "xx", null or one-letter input fall through to en-US.
      if (!string.IsNullOrEmpty(localeName) && localeName.Length >= 2)
      {
        var culture = localeName.Substring(0, 2).ToLower();

        foreach (var key in LocaleLanguages.Keys)
        {
          if (!String.IsNullOrEmpty(culture) && key.StartsWith(culture))
          {
            return GetInfoWithTrueFormat(key);
          }
        }
      }
      return new CultureInfo(InvariantLocale);
    }

    public static void UpdateSupportedLanguages(List<int> supportedLanguages)
    {
      _supportedLanguages = supportedLanguages;
    }

    private static CultureInfo GetInfoWithTrueFormat(string localeName)
    {
      // The indexer throws for names outside the table; GetCultureInfo only passes its own keys.
      var lang = LocaleLanguages[localeName];
      switch (lang)
      {
        case (int) Language.Korean:
          var cultureInfo = new CultureInfo(localeName);
          // Korean culture gets its full, short and long time patterns replaced before it is
          // returned; other locales keep the .NET defaults.
          cultureInfo.DateTimeFormat.FullDateTimePattern = "yyyy'년' M'월' d'일' tt h'시' mm'분' ss'초'";
          cultureInfo.DateTimeFormat.ShortTimePattern = "h:mm tt";
          cultureInfo.DateTimeFormat.LongTimePattern = "h'시' mm'분' ss'초' tt";
          return cultureInfo;
        default:
          return new CultureInfo(localeName);
      }
    }

    public static bool UseLeftAling()
    {
      // True only when the current culture name exactly equals the Chinese entry's key.
      string nameCulture = AppModel.GetCurrentCulture().Name;
      var enumCulture = LanguageHelper.GetLanguage(nameCulture);

      if (enumCulture == Language.Chinese)
        return true;

      return false;
    }

    public static string GetCurrentLocaleShortName()
    {
      return AppModel.GetCurrentCulture().TwoLetterISOLanguageName;
    }
  }
}
