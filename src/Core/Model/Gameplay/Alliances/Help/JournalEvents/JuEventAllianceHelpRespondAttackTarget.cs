using Json;
using Assets.Core.Model.Gameplay.Journal;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
  /// <summary>
  /// A member answered one of the player's attack requests. Once the answers reach the limit the
  /// request ends at the event's time.
  /// </summary>
  public class JuEventAllianceHelpRespondAttackTarget : JEvent
  {
    [Json("r")] private long _requestId;
    [Json("o")] private long _originUserId;
    [Json("m")] private int _maxMembersAbleToRespond;

    public override void Apply(UserEditGuard user)
    {
      var request = user.Alliance.Help.GetUserRequest(_requestId, false);
      if (request == null)
        return;
      request.RespondedUserIds.Add(_originUserId);
      request.ResponsesCount++;
      if (request.ResponsesCount >= _maxMembersAbleToRespond)
        request.ValidTill = Time;
      user.Alliance.Help.OnChanged.Enqueue();
    }
  }
}
