/*
 * Applies a signed change to the user's count of help responses given today. The count is reset to
 * zero first when its stored day differs from the event's calendar day.
 */
using System;
using Json;
using Assets.Core.Model.Gameplay.Journal;

namespace Assets.Core.Model.Gameplay.Alliances.Help.JournalEvents
{
  public class JuEventAllianceHelpUpdateResponsesGiven : JEvent
  {
    [Json("c")] private int _change;

    public override void Apply(UserEditGuard user)
    {
      ActualiseResponsesGivenCount(user, Time);
      // The count is clamped at zero. Example: a count of 1 with a change of -3 gives 0.
      var count = Math.Max(user.Alliance.Help.ResponsesGivenCount + _change, 0);
      user.Alliance.Help.ResponsesGivenCount = count;
      user.Alliance.Help.OnChanged.Enqueue();
    }

    private static void ActualiseResponsesGivenCount(UserEditGuard user, DateTime time)
    {
      // Only the calendar day is compared, so any time on the same day keeps the count.
      var actualDate = time.Date;
      if (user.Alliance.Help.ResponsesGivenActualDate == null || user.Alliance.Help.ResponsesGivenActualDate.Value != actualDate)
      {
        user.Alliance.Help.ResponsesGivenActualDate = actualDate;
        user.Alliance.Help.ResponsesGivenCount = 0;
      }
    }
  }
}
