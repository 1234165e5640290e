/*
 * Three settings classes built from sign-in parameters. AllianceCityFlagSettings comes from the
 * JSON after the first colon of "flag_tournament_settings:". TowersSettings combines exact-entry
 * flags with counts read through FeatureSettings.GetValue. TrackedMapSettings combines an exact
 * "map_tracking" flag with a JSON blob under "map_tracking_settings:".
 */
using Assets.Core.Model.Gameplay.Login;

namespace Assets.Core.Model.Common.Settings
{
  public class AllianceCityFlagSettings
  {
    [Json.Json("e")] public bool Enabled;
    [Json.Json("w")] public int[] AllianceFlagsWeights;
    [Json.Json("o")] public int OwnFlagKeepingBonusPercent;
    [Json.Json("d")] public double BonusesDurationHours;
    [Json.Json("b")] public Assets.Core.Model.Gameplay.Static.Data.AllianceTacticsBonuses KeepingOwnFlagBonuses;
    
    /// <summary>
    /// These two fields have no JSON key attribute; instances built by the constructor start them
    /// at 3 and 1.
    /// </summary>
    public int MinAllianceCityLevel = 3;
    public int MinAllianceCityDaysExists = 1;

    public AllianceCityFlagSettings()
    {
    }

    public static AllianceCityFlagSettings Create(SignInResultDto dto)
    {
      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("flag_tournament_settings:"));
      if (parameter == null)
        return new AllianceCityFlagSettings();

      var indexOfColon = parameter.IndexOf(':');
      var data = parameter.Substring(indexOfColon + 1);

      return Json.JsonMain.FromJsonStr<AllianceCityFlagSettings>(data, false);
    }
  }

  public class TowersSettings
  {
    public readonly bool Enabled;
    public readonly bool FortificationEnabled;
    public readonly bool DelayUpgradeEnabled;
    public readonly bool DefenderLimitEnabled;
    public readonly int UpdateSendingsCount;
    public readonly int FortificationUpdateSendingsCount;

    public TowersSettings(SignInResultDto dto)
    {
      // Contains needs exact entries, so a parameter such as "towers_enabled:x" would not set the
      // flag.
      Enabled = dto.SignInParameters.Contains("towers_enabled");
      FortificationEnabled = dto.SignInParameters.Contains("towers_fortification_enabled");
      DelayUpgradeEnabled = dto.SignInParameters.Contains("towers_delay_upgrade_enabled");
      DefenderLimitEnabled = dto.SignInParameters.Contains("defender_limit_enabled");

      // The last arguments, 100 and 20, are the defaults handed to GetValue for the two sendings
      // counts.
      UpdateSendingsCount = FeatureSettings.GetValue(dto, "tower_resources_sendings_count", int.TryParse, 100);
      FortificationUpdateSendingsCount = FeatureSettings.GetValue(dto, "tower_fortification_resources_sendings_count", int.TryParse, 20);
    }
  }

  public class TrackedMapSettings
  {
    private class Dto
    {
      [Json.Json("l")] public int TrackedBlocksLimit;
    }

    public readonly bool Enabled;
    public readonly int TrackedBlocksLimit;

    public TrackedMapSettings(SignInResultDto dto)
    {
      // The exact "map_tracking" entry sets Enabled; the "map_tracking_settings:" parameter does
      // not.
      Enabled = dto.SignInParameters.Contains("map_tracking");
      var valueJson = FeatureSettings.GetValueJson<Dto>(dto, "map_tracking_settings:");

      // When no settings JSON is found, TrackedBlocksLimit stays 0.
      if (valueJson != null)
      {
        TrackedBlocksLimit = valueJson.TrackedBlocksLimit;
      }
    }
  }
}
