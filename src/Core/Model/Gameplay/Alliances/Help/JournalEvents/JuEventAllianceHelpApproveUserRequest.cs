using Json;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Journal;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
  /// <summary>
  /// The alliance approved one of the player's requests; an unknown request is skipped.
  /// </summary>
  public class JuEventAllianceHelpApproveUserRequest : JEvent
  {
    [Json("r")] private long _requestId;

    public override void Apply(UserEditGuard user)
    {
      var request = user.Alliance.Help.GetUserRequest(_requestId);
      if (request == null)
        return;
      request.State = AllianceHelpRequestState.Approved;
      user.Alliance.Help.OnChanged.Enqueue();
    }
  }
}
