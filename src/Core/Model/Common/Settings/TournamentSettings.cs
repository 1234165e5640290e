/*
 * Fills tournament point requirements from the JSON after the first colon of the "tournaments:"
 * sign-in parameter. Without that parameter, the returned instance has RequiredPoints left null,
 * so callers need a null check. Each RequiredPoints entry pairs a stats type and an alliance flag
 * with a point count.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Login;
using Assets.Core.Model.Gameplay.Quests.Data;
using Json;

namespace Assets.Core.Model.Common.Settings
{
  public class TournamentSettings
  {
    [Json.Json("p")] public List<RequiredPoints> RequiredPoints;

    public TournamentSettings()
    {
    }

    public static TournamentSettings Create(SignInResultDto dto)
    {
      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("tournaments:"));

      if (parameter == null)
      {
        return new TournamentSettings();
      }

      var indexOfColon = parameter.IndexOf(':');
      var data = parameter.Substring(indexOfColon + 1);

      return JsonMain.FromJsonStr<TournamentSettings>(data, false);
    }
  }

  public class RequiredPoints
  {
    [Json.Json("t")] public TournamentStatsType StatsType;
    [Json.Json("a")] public bool AllianceTournament;
    [Json.Json("p")] public int Points;
  }
}
