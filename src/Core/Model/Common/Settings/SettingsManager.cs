/*
 * Holds the client's settings in two groups. Server-driven objects such as GameServer and Features
 * are rebuilt from each sign-in result through Update. Device-local preferences are kept in
 * PlayerPrefs through Local, and every local setter saves at once. SettingState values are stored
 * as ints under the key constants, and the culture helpers combine the server credentials locale,
 * a cached two-letter code and the device locale. GetEnabledLanguages and the LocalSettingState
 * methods merge these sources for the UI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Assets.Core.Model.Common.Settings
{
  using Assets.Core.Dependencies.Helpers;
  using Core.Model.Common;
  using Core.Model.Gameplay.IntroScreen;
  using Core.Model.Gameplay.Login;
  using Core.Model.Gameplay.Users;
  using Core.Model.Network.LogServer;
  using Json;

  public class SettingsManager
  {
    /// <summary>
    /// These strings are the persisted PlayerPrefs keys; renaming one makes previously stored
    /// values unreachable.
    /// </summary>
    private const string GameLocaleNameKey = "GameCultureKey";
    private const string HdModeKey = "HdMode";
    private const string HdModeAllowedKey = "HdModeAllowed";
    private const string AnimationKey = "AnimationEnabled";
    private const string AnimationStateWasChangedKey = "AnimationStateWasChangedKey";
    private const string NotificationKey = "NotificationEnabled";
    private const string SoundKey = "SoundEnabled";
    private const string MusicKey = "MusicEnabled";
    private const string AverageFpsKey = "AverageFps";
    private const string IntroGroupKey = "IntroGroup";
    private const string DeviceGuidKey = "DeviceGuidKey";
    private const string CanUseKayakoKey = "CanUseKayakoKey";
    private const string KnownAcceptedInvitesCountKey = "KnownAcceptedInvitesCount";
    private const string KnownPostsIdsKey = "KnownPostsIds";

    public DeviceData Device;
    public string AppBundleName;
    public AuthServerSettings AuthServer;
    public GameServerSettings GameServer;
    public LogServiceSettings LogService;
    public BundleSettings Bundles;
    public IntroScreenData WelcomeScreenData = new IntroScreenData();
    public string InstallReferredUrl;
    public CommonSocialData SocialUser;
    public FeatureSettings Features;

    public readonly LocalSettings Local = new LocalSettings();
    public readonly CloudSettings Cloud = new CloudSettings();

    public SettingState HdModeAllowed
    {
      get { return (SettingState) Local.GetInt(HdModeAllowedKey); }
      set
      {
        Local.SetInt(HdModeAllowedKey, (int) value);
        Local.Save();
      }
    }

    public SettingState HdModeEnabled
    {
      get { return (SettingState) Local.GetInt(HdModeKey); }
      set
      {
        Local.SetInt(HdModeKey, (int) value);
        Local.Save();
      }
    }

    /// <summary>
    /// In-memory only. While true, AnimationEnabled and GetAnimationLocalState report Disabled
    /// whatever value is stored.
    /// </summary>
    public bool AnimationBlocked;

    public SettingState AnimationEnabled
    {
      get
      {
        if (AnimationBlocked)
        {
          return SettingState.Disabled;
        }

        var animationEnabled = (SettingState) Local.GetInt(AnimationKey);
        // The first read of an Undefined value stores Enabled, so later reads see an explicit
        // choice.
        if (animationEnabled == SettingState.Undefined)
        {
          animationEnabled = SettingState.Enabled;
          Local.SetInt(AnimationKey, (int) animationEnabled);
          Local.Save();
        }

        return animationEnabled;
      }
      set
      {
        // The flag is set on every assignment, even one that repeats the stored value.
        // GetAnimationLocalState uses it to switch from Enabled to TurnOn or TurnOff.
        AnimationStateWasChanged = 1;
        Local.SetInt(AnimationKey, (int) value);
        Local.Save();
      }
    }

    /// <summary>
    /// Stored as an int; 0 means the user never changed the animation setting.
    /// </summary>
    private int AnimationStateWasChanged
    {
      get { return Local.GetInt(AnimationStateWasChangedKey); }
      set
      {
        Local.SetInt(AnimationStateWasChangedKey, value);
        Local.Save();
      }
    }

    public SettingState NotificationsEnabled
    {
      get { return (SettingState) Local.GetInt(NotificationKey); }
      set
      {
        Local.SetInt(NotificationKey, (int) value);
        Local.Save();
      }
    }

    public int AverageFps
    {
      get { return Local.GetInt(AverageFpsKey); }
      set
      {
        Local.SetInt(AverageFpsKey, value);
        Local.Save();
      }
    }

    public void SetAverageFps(int fps)
    {
      if (fps == 0)
        return;

      var averageFps = AverageFps;
      // Each call halves the weight of older samples. For example, an average of 41 and a new fps
      // of 60 give (41+60)/2 = 50 with integer division. The first nonzero sample is stored as is,
      // and zero samples are ignored.
      var newFps = averageFps != 0 ? (averageFps + fps) / 2 : fps;
      AverageFps = newFps;
    }

    public SettingState SoundEnabledLocal
    {
      get { return (SettingState) Local.GetInt(SoundKey); }
      set
      {
        Local.SetInt(SoundKey, (int) value);
        Local.Save();
      }
    }

    public SettingState MusicEnabledLocal
    {
      get { return (SettingState) Local.GetInt(MusicKey); }
      set
      {
        Local.SetInt(MusicKey, (int) value);
        Local.Save();
      }
    }

    public int IntroGroup
    {
      // Reports -1 when no group was ever stored, so a stored 0 stays distinguishable.
      get { return !Local.IsExist(IntroGroupKey) ? -1 : Local.GetInt(IntroGroupKey); }
      set
      {
        Local.SetInt(IntroGroupKey, value);
        Local.Save();
      }
    }

    /// <summary>
    /// Generated on the first read and persisted, so later reads return the same value until the
    /// key is deleted.
    /// </summary>
    public string DeviceGuid
    {
      get
      {
        if (Local.IsExist(DeviceGuidKey))
        {
          return Local.GetString(DeviceGuidKey);
        }

        var guid = Guid.NewGuid().ToString();
        Local.SetString(DeviceGuidKey, guid);
        Local.Save();
        return guid;
      }
    }

    public bool CanUseKayako
    {
      // Any nonzero stored int reads as true; only Update writes it, copying the value from
      // Features.
      get { return Local.GetInt(CanUseKayakoKey) != 0; }
      private set
      {
        Local.SetInt(CanUseKayakoKey, value ? 1 : 0);
        Local.Save();
      }
    }

    public int KnownAcceptedInvitesCount
    {
      get { return !Local.IsExist(KnownAcceptedInvitesCountKey) ? 0 : Local.GetInt(KnownAcceptedInvitesCountKey); }
      set
      {
        Local.SetInt(KnownAcceptedInvitesCountKey, value);
        Local.Save();
      }
    }

    /// <summary>
    /// GameServer must already be set. Features is rebuilt before CanUseKayako is copied from it,
    /// and persisting that copy keeps the last server value available before the next sign-in.
    /// </summary>
    public void Update(SignInResultDto dto)
    {
      GameServer.Update(dto);
      Features = new FeatureSettings(dto);
      LogService = LogServiceSettings.Create(dto);
      CanUseKayako = Features.CanUseKayako;
    }

    /// <summary>
    /// Builds a short diagnostic line. A lone " -", " --" or " ---" marks a missing device, game
    /// server or credentials. With version code "123", client "1.2", social id "abc", user 5,
    /// cluster 3, segment 7 and locale "en", the result is "vc123 v1.2 abc 5 c03:s07:en".
    /// </summary>
    public string ToUserInfoString()
    {
      if (Device == null)
      {
        return " -";
      }

      var deviceVersion = Device.VersionCode;

      if (!string.IsNullOrEmpty(deviceVersion))
      {
        // An empty or null version code adds no "vc" prefix.
        deviceVersion = "vc" + deviceVersion + " ";
      }

      if (GameServer == null)
      {
        return deviceVersion + " --";
      }

      var gsCredentials = GameServer.Credentials;

      if (gsCredentials == null)
      {
        return deviceVersion + " ---";
      }

      var gameCluster = GameServer.Cluster;

      var clientInfo = String.Format("{2}v{0} {1}",
              gsCredentials.ClientVersion,
              gsCredentials.UserSocialId,
              deviceVersion);

      if (gameCluster == null)
      {
        return clientInfo;
      }

      var segments = GameServer.Segments;

      // User id 0 or missing segments give the shorter form, with no user id and no segment.
      if (gsCredentials.UserId != 0 && segments != null)
      {
        return String.Format("{0} {1} c{2:00}:s{3:00}:{4}",
              clientInfo,
              gsCredentials.UserId,
              gameCluster.Id,
              segments.CurrentId,
              gameCluster.Locale);
      }

      return String.Format("{0} c{1:00}:{2}", clientInfo, gameCluster.Id, gameCluster.Locale);
    }

    /// <summary>
    /// While the app is active, the culture comes from the server credentials locale, and its
    /// two-letter code is cached. Otherwise the cached code is used, then the device locale cut to
    /// two letters. For example, a cached "de" maps to "de-DE", and unknown codes fall back to
    /// en-US.
    /// </summary>
    public CultureInfo GetDeviceCulture()
    {
      if (AppModel.IsActive)
      {
        var culture = LanguageHelper.GetCultureInfo(GameServer.Credentials.Locale);
        SaveLocale(culture);
        return culture;
      }

      var localeName = Local.GetString(GameLocaleNameKey);

      if (string.IsNullOrEmpty(localeName))
      {
        localeName = Device != null ? Device.DeviceLocale : DeviceManager.GetLocale();
      
        if (!string.IsNullOrEmpty(localeName) && localeName.Length >= 2)
        {
          localeName = localeName.Substring(0, 2);
        }
      }
      return LanguageHelper.GetCultureInfo(localeName);
    }

    public void SaveDeviceLocale(string locale)
    {
      // This writes through AppModel.Settings rather than this instance's GameServer. The
      // CultureInfo constructor throws for names .NET does not recognise.
      AppModel.Settings.GameServer.Credentials.UpdateLocale(locale);
      var cultureInfo = new CultureInfo(locale);
      SaveLocale(cultureInfo);
    }

    private void SaveLocale(CultureInfo culture)
    {
      // Only the two-letter code is stored, and the write and save happen only when it differs
      // from the saved value.
      var localeName = culture.TwoLetterISOLanguageName;
      var savedValue = Local.GetString(GameLocaleNameKey);
      if (savedValue != localeName)
      {
        Local.SetString(GameLocaleNameKey, localeName);
        Local.Save();
      }
    }

    public IEnumerable<Language> GetEnabledLanguages()
    {
      // Before a sign-in has built Features, the supported-list filter in LanguageHelper applies.
      // Afterwards only Features.DisabledLanguages counts.
      if (Features == null)
      {
        return LanguageHelper.GetEnabledLanguages();
      }

      var disabled = Features.DisabledLanguages;
      if (disabled == null || disabled.Length == 0)
      {
        return LanguageHelper.Languages;
      }

      // A language is dropped when its exact ToLocale string appears in the disabled list, so
      // "de-DE" removes German but "de-de" removes nothing.
      return LanguageHelper.Languages.Where(l => disabled.FirstOrDefault(dl => dl == l.ToLocale()) == null);
    }

    /// <summary>
    /// Undefined means the user never chose, so report Enabled or Disabled from HdModeAllowed.
    /// After a choice, report TurnOn or TurnOff.
    /// </summary>
    public LocalSettingState GetHdModeLocalState()
    {
      return HdModeEnabled == SettingState.Undefined
        ? (HdModeAllowed == SettingState.Enabled) ? LocalSettingState.Enabled : LocalSettingState.Disabled
        : (HdModeEnabled == SettingState.Enabled) ? LocalSettingState.TurnOn : LocalSettingState.TurnOff;
    }

    /// <summary>
    /// Stays Enabled until the user changes animation once, then TurnOn or TurnOff.
    /// </summary>
    public LocalSettingState GetAnimationLocalState()
    {
      if (AnimationBlocked)
      {
        return LocalSettingState.Disabled;
      }

      return AnimationStateWasChanged == 0
        ? LocalSettingState.Enabled
        : AnimationEnabled == SettingState.Enabled ? LocalSettingState.TurnOn : LocalSettingState.TurnOff;
    }

    /// <summary>
    /// Each read deserializes a new dictionary, so changes to it persist only when it is assigned
    /// back. Assigning null leaves the stored value untouched.
    /// </summary>
    public Dictionary<int, int> KnownPostsIds
    {
      get
      {
        var data = Local.GetString(KnownPostsIdsKey);
        return !string.IsNullOrEmpty(data)
          ? JsonMain.FromJsonStr<Dictionary<int, int>>(data, false)
          : new Dictionary<int, int>();
      }
      set
      {
        if (value == null)
          return;
        var jsonStr = JsonMain.ToJsonStr(value, false);
        Local.SetString(KnownPostsIdsKey, jsonStr);
        Local.Save();
      }
    }
  }
}
