/*
 * Reads several shop flags, each true only when the sign-in parameters contain its exact entry. It
 * also reads a JSON list of troop auto-hide intervals from the text after the first colon of the
 * "autohide_settings" parameter; without that parameter the list is empty and auto-hide is always
 * off. IsAutohideTroopsEnabled applies the first interval that contains the user's registration
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Login;
using Json;

namespace Assets.Core.Model.Common.Settings
{
  public class ShopSettings
  {
    private class AutoHideTroopsSettingInterval
    {
      [Json.Json("e")] public bool Enabled;
      [Json.Json("a")] public bool AbTestEnabled;
      [Json.Json("s")] public DateTime StartDate;
      [Json.Json("g")] public DateTime EndDate;
    }

    public readonly bool ClaimedTroopsOrdersEnabled;
    public readonly bool SeparatedConstructionWorkers;
    public readonly bool ConstructionWorkerTimeValidationEnabled;
    public readonly bool ResearcherTimeValidationEnabled;
    public readonly bool InventoryItemDestroyerTimeValidationEnabled;
    private readonly List<AutoHideTroopsSettingInterval> _autohideTroopsSettings;

    public ShopSettings(SignInResultDto dto)
    {
      ClaimedTroopsOrdersEnabled = dto.SignInParameters.Contains("claimed_troops_orders_enabled");
      SeparatedConstructionWorkers = dto.SignInParameters.Contains("separated_construction_workers");
      ConstructionWorkerTimeValidationEnabled = dto.SignInParameters.Contains("construction_worker_time_validation_enabled");
      ResearcherTimeValidationEnabled = dto.SignInParameters.Contains("researcher_time_validation_enabled");
      InventoryItemDestroyerTimeValidationEnabled = dto.SignInParameters.Contains("inventory_item_destroyer_time_validation_enabled");

      var parameter = dto.SignInParameters.Find(p => p != null && p.StartsWith("autohide_settings"));

      if (parameter == null)
      {
        _autohideTroopsSettings = new List<AutoHideTroopsSettingInterval>();
        return;
      }

      var indexOfColon = parameter.IndexOf(':');

      var data = parameter.Substring(indexOfColon + 1);
      _autohideTroopsSettings = JsonMain.FromJsonStr<List<AutoHideTroopsSettingInterval>>(data, false);
    }

    public bool IsAutohideTroopsEnabled(long userId, DateTime userRegTime)
    {
      // Both bounds are exclusive, so a registration time exactly at StartDate or EndDate matches
      // no interval.
      var setting = _autohideTroopsSettings.Find(i => i.StartDate < userRegTime && i.EndDate > userRegTime);

      if (setting == null)
        return false;

      if (setting.Enabled)
        return true;

      // The A/B test covers users with even ids: 42 gets true and 43 false. Since -3 % 2 is -1,
      // negative odd ids are excluded as well.
      return setting.AbTestEnabled && userId%2 == 0;
    }
  }
}
