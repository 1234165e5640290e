/*
 * Applies another member's speed-up response to a building help request. It pulls the building's
 * construction window earlier by the boost, then records the responder on the request. The
 * request's expiry is set from the response count. The user is then normalized and a help change
 * is signalled.
 */
using System;
using System.Reflection;
using Json;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Journal;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
  public class JuEventAllianceHelpRespondBuildingTarget : JEvent
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [Json("b")] private long _buildingId;
    [Json("s")] private double _boostSeconds;
    [Json("r")] private long _requestId;
    [Json("o")] private long _originUserId;
    [Json("m")] private int _maxMembersAbleToRespond;

    public override void Apply(UserEditGuard user)
    {
      var building = user.Sector.GetBuilding(_buildingId);
      // Both construction times are required because both get shifted. A missing or idle building
      // returns before the request is touched, so the response is not counted.
      if (building == null || building.ConstructionInfo.ConstructionFinishTime == null ||
          building.ConstructionInfo.ConstructionStartTime == null)
        return;
      // Start and finish move by the same amount, so the duration is kept. Example: a boost of 60
      // moves a 10:00–10:05 window to 9:59–10:04.
      building.ConstructionInfo.ConstructionFinishTime =
        building.ConstructionInfo.ConstructionFinishTime.Value.AddSeconds(-_boostSeconds);
      building.ConstructionInfo.ConstructionStartTime =
        building.ConstructionInfo.ConstructionStartTime.Value.AddSeconds(-_boostSeconds);
      // The building times are already shifted when a missing request is logged and the method
      // returns.
      var request = user.Alliance.Help.GetUserRequest(_requestId, false);
      if (request == null)
      {
        Log.ErrorFormat(
          "Alliance help response (building) rejected in target journal event - request is not found\r\n  UserId: {0}, BuildingId = {1}, BoostSeconds: {2}, RequestId: {3}",
          user.Id, _buildingId, _boostSeconds, _requestId);
        return;
      }
      request.RespondedUserIds.Add(_originUserId);
      request.ResponsesCount++;
      // Reaching the cap expires the request at the event time. Otherwise it stays valid until the
      // new finish time. Example: with a cap of 5, the fifth response sets ValidTill to Time.
      request.ValidTill = request.ResponsesCount >= _maxMembersAbleToRespond
        ? Time
        : building.ConstructionInfo.ConstructionFinishTime.Value;
      Normalizer.Normalize(user, Time);
      user.Alliance.Help.OnChanged.Enqueue();
    }
  }
}
