/*
 * Two settings classes, each filled from the JSON after the first colon of its own sign-in
 * parameter: "st:" for the first and "stv2:" for the second. The prefixes do not overlap, because
 * "stv2:" has no colon right after "st". Without a matching parameter, Create returns a default
 * instance with Enabled false and every delay zero.
 */
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Common.Settings
{
  public class SectorTeleportationSettings
  {
    [Json.Json("e")] public bool Enabled;
    [Json.Json("d")] public double InactiveDaysTimeout;
    [Json.Json("r")] public double RegularTeleportationDelayDays;
    [Json.Json("n")] public double RandomTeleportationDelayDays;

    public SectorTeleportationSettings()
    {}

    public static SectorTeleportationSettings Create(SignInResultDto dto)
    {
      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("st:"));

      if (parameter == null)
      {
        return new SectorTeleportationSettings();
      }

      var indexOfColon = parameter.IndexOf(':');

      var data = parameter.Substring(indexOfColon + 1);

      return JsonMain.FromJsonStr<SectorTeleportationSettings>(data, false);
    }
  }

  public class SectorTeleportationV2Settings
  {
    [Json.Json("e")] public bool Enabled;
    [Json.Json("r")] public double RegularTeleportationDelayDays;
    /// <summary>
    /// The JSON key "d" here holds RandomTeleportationDelayDays, while in
    /// SectorTeleportationSettings "d" is InactiveDaysTimeout, so payloads for the two classes are
    /// not interchangeable.
    /// </summary>
    [Json.Json("d")] public double RandomTeleportationDelayDays;

    public SectorTeleportationV2Settings()
    {}

    public static SectorTeleportationV2Settings Create(SignInResultDto dto)
    {
      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("stv2:"));

      if (parameter == null)
      {
        return new SectorTeleportationV2Settings();
      }

      var indexOfColon = parameter.IndexOf(':');

      var data = parameter.Substring(indexOfColon + 1);

      return JsonMain.FromJsonStr<SectorTeleportationV2Settings>(data, false);
    }
  }
}
