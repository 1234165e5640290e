using Json;
using Assets.Core.Model.Gameplay.Journal;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
  /// <summary>
  /// The alliance rejected one of the player's requests, which is dropped.
  /// </summary>
  public class JuEventAllianceHelpRejectUserRequest : JEvent
  {
    [Json("r")] private long _requestId;

    public override void Apply(UserEditGuard user)
    {
      user.Alliance.Help.RemoveUserRequest(_requestId);
      user.Alliance.Help.OnChanged.Enqueue();
    }
  }
}
