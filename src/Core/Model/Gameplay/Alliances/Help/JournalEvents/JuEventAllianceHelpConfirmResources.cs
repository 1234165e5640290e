using Json;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Journal;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
  /// <summary>
  /// Resources a member sent for one of the player's resource requests have arrived: they move
  /// from the unconfirmed to the confirmed amounts.
  /// </summary>
  public class JuEventAllianceHelpConfirmResources : JEvent
  {
    [Json("r")] private long _requestId;
    [Json("o")] private long _originUserId;
    [Json("c")] private Resources _resources;

    public override void Apply(UserEditGuard user)
    {
      var request = user.Alliance.Help.GetUserRequest(_requestId, false);
      if (request == null || request.ResourcesInfo == null || _resources == null)
        return;
      if (request.ResourcesInfo.ResourcesUnconfirmed.GreaterOrEquals(_resources))
        request.ResourcesInfo.ResourcesUnconfirmed.Substract(_resources);
      request.ResourcesInfo.ResourcesConfirmed.Add(_resources);
      if (!request.RespondedUserIds.Contains(_originUserId))
      {
        request.RespondedUserIds.Add(_originUserId);
        request.ResponsesCount++;
      }
      user.Alliance.Help.OnChanged.Enqueue();
    }
  }
}
