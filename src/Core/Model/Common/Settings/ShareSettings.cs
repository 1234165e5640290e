/*
 * Parses sharing settings from the JSON after the first colon of the "swe:" sign-in parameter and
 * attaches the sign-in referral data. Link picks a per-locale link for the current user, falls
 * back to the "en-us" entry and then to the single link, and appends the referral data while the
 * app is active. IsWindowEnabled checks a window id against the enabled list, and it returns false
 * when no list was sent.
 */
using Assets.Core.Model.Gameplay.Login;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Common.Settings
{
  public class ShareSettings
  {
    [Json.Json("l")] private string _link;
    [Json.Json("j")] private Dictionary<string, string> _links;
    [Json.Json("h")] private List<int> _windowsEnabled;
    [JsonSkip] private string _referralData;

    public ShareSettings()
    {
    }

    public static ShareSettings Create(SignInResultDto dto)
    {
      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("swe:"));

      if (parameter == null)
      {
        return new ShareSettings();
      }

      var indexOfColon = parameter.IndexOf(':');

      var data = parameter.Substring(indexOfColon + 1);

      var result = JsonMain.FromJsonStr<ShareSettings>(data, false);
      // Referral data is set only on this path, so a default instance never appends it.
      result._referralData = dto.ReferralData;

      return result;
    }

    [JsonSkip]
    public string Link
    {
      get
      {
        // Without a per-locale map, the single link is returned as is, and no referral data is
        // appended.
        if (_links == null)
          return _link;

        string locale = null;
        if (AppModel.IsActive)
        {
          // The user handle is disposed right after the locale is read.
          using (var userRG = AppModel.ReadUserOrUseCurrent())
          {
            locale = userRG.GameSettings.LocaleName;
          }
        }
        var link = GetLink(locale) ?? GetLink("en-us") ?? _link;

        return !AppModel.IsActive || string.IsNullOrEmpty(_referralData)
          ? link
          : link + _referralData;
      }
    }

    private string GetLink(string locale)
    {
      if (_links == null || locale == null)
        return null;
      string link;
      // Lookups lowercase the locale, so "de-DE" finds the key "de-de"; map keys must therefore be
      // lowercase to match.
      _links.TryGetValue(locale.ToLower(), out link);
      return link;
    }

    public bool IsWindowEnabled(int window)
    {
      return _windowsEnabled != null && _windowsEnabled.Contains(window);
    }
  }
}
