/*
 * JSON shapes for an alliance notification: a type plus a data block. Time is marked JsonSkip, so
 * its value never comes from JSON.
 */
using System;
using Json;

using Assets.Core.Model.Gameplay.Alliances.Cities.Data;

namespace Assets.Core.Model.Gameplay.Alliances.Notifications
{
  public class AllianceNotification
  {
    [Json("t")]
    public AllianceNotificationType Type;
    [Json("d")]
    public AllianceNotificationData Data;
    [JsonSkip]
    public DateTime Time;
  }

  /// <summary>
  /// Every field is nullable or a reference, so a notification fills only the fields it needs.
  /// </summary>
  public class AllianceNotificationData
  {
    [Json("i")] public long? CityId;
    [Json("e")] public long? EnemyCityId;
    [Json("t")] public int? TechId;
    [Json("s")] public DateTime? StartTime;
    [Json("f")] public DateTime? FinishTime;
    [Json("p")] public Map.MapPos Position;
    [Json("n")] public DateTime? TeleportationTime;
    [Json("r")] public AllianceResources AllianceResources;
    [Json("l")] public int? Level;
    [Json("d")] public DateTime? DowngradeTime;
    [Json("na")] public string Name;
  }
}
