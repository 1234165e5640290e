/*
 * Holds a process-wide ILocalizator set by Init and formats dates and times with its current
 * culture. Each formatter shifts the given time by the machine's UTC offset for that time before
 * formatting. Time patterns come from GetTimePattern, which forces a 24-hour pattern when the
 * current language is Chinese. The date and time helpers read Instance without a null check, so
 * they need Init to have run first.
 */
using System;
using Assets.Core.Model.Common.Settings;

namespace Assets.Core.Model.Common.Localization
{
  public static class Localizer
  {
    #region Constants

    /// <summary>
    /// A binding path that starts with this character may find no value without an error log.
    /// </summary>
    public const char IgnoreCharacter = '~';

    #endregion

    #region Static Fields

    private static ILocalizator _localizator;

    #endregion

    #region Public Properties

    public static ILocalizator Instance
    {
      get { return _localizator; }
    }

    #endregion

    #region Public Methods

    public static void Init(ILocalizator implementation)
    {
      _localizator = implementation;
    }

    public static string SafeLocalize(string key)
    {
      var l = _localizator;
      // Before Init, or after Init with null, returns the key unchanged.
      return l == null ? key : l.Localize(key);
    }

    public static bool IsEnglish
    {
      get { return _localizator != null && _localizator.Locale == "en"; }
    }

    public static string GetLocalDateTimeString(DateTime time, bool addSeconds = false, string separator = " ", string tFormat = null, string dFormat = null)
    {
      var format = Instance.CurrentCulture.DateTimeFormat;
      // The input is treated as UTC. For example, with a +03:00 offset, 12:00 becomes 15:00.
      var offset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
      var localTime = time + offset;
      var timePattern = GetTimePattern(format, addSeconds);
      var timeString = localTime.ToString(timePattern);
      var shortDateString = localTime.ToString(format.ShortDatePattern);

      // tFormat and dFormat are composite formats with {0} for the formatted part. For example,
      // "[{0}]" turns "14:05" into "[14:05]".
      if (!String.IsNullOrEmpty(tFormat))
        timeString = String.Format(tFormat, timeString);

      if (!String.IsNullOrEmpty(dFormat))
        shortDateString = String.Format(dFormat, shortDateString);

      return shortDateString + separator + timeString;
    }

    public static string GetLocalTimeString(DateTime time, bool addSeconds = false, string separator = " ", string format = null)
    {
      var info = Instance.CurrentCulture.DateTimeFormat;
      var offset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
      var localTime = time + offset;
      var timePattern = GetTimePattern(info, addSeconds);
      // A caller-supplied format replaces the culture pattern entirely, so addSeconds then has no
      // effect.
      var timeString = localTime.ToString(format ?? timePattern);

      return timeString;
    }

    public static string GetLocalDateString(DateTime time, string format = null)
    {
      var info = Instance.CurrentCulture.DateTimeFormat;
      var offset = TimeZone.CurrentTimeZone.GetUtcOffset(time);
      var localTime = time + offset;
      var result = localTime.ToString(info.ShortDatePattern);
      if (!String.IsNullOrEmpty(format))
        result = String.Format(format, result);

      return result;
    }

    static string GetTimePattern(System.Globalization.DateTimeFormatInfo format, bool addSeconds)
    {
      // The language comes from AppModel's current culture, not from Instance.CurrentCulture, so
      // the two can differ.
      if (LanguageHelper.GetLanguage(AppModel.GetCurrentCulture().Name) == Language.Chinese)
        return addSeconds ? "HH:mm:ss" : "HH:mm";

      return addSeconds ? format.LongTimePattern : format.ShortTimePattern;
    }

    #endregion
  }
}
