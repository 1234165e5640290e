/*
 * Settles a set of expired help request ids during normalization. Matching attack-type requests
 * stay in the list and are marked Completed. Every other matching request is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Normalization
{
  public class NEventAllianceHelpProcessExpiredUserRequests : NEvent
  {
    /// <summary>
    /// These request types are kept and completed rather than removed.
    /// </summary>
    private static readonly HashSet<AllianceHelpRequestTypeId> RequestTypesToComplete = new HashSet<AllianceHelpRequestTypeId>
    {
      AllianceHelpRequestTypeId.AttackSector, AllianceHelpRequestTypeId.AttackTower,
      AllianceHelpRequestTypeId.AttackAllianceCity
    };

    /// <summary>
    /// Ids that match none of the user's requests are ignored.
    /// </summary>
    private readonly HashSet<long> _requestIds;

    public NEventAllianceHelpProcessExpiredUserRequests(DateTime time, HashSet<long> requestIds) : base(time)
    {
      _requestIds = requestIds;
    }

    protected override void PostProcess(UserEditGuard user, DateTime fromTime)
    {
      var requests = user.Alliance.Help.GetUserRequests();
      foreach (var request in requests.Where(r => _requestIds.Contains(r.Id) && RequestTypesToComplete.Contains(r.TypeId)))
      {
        request.State = AllianceHelpRequestState.Completed;
      }
      // Uses the negated type test of the loop above, so each listed request is either completed
      // or removed, never both.
      user.Alliance.Help.RemoveUserRequests(r => _requestIds.Contains(r.Id) && !RequestTypesToComplete.Contains(r.TypeId));
    }
  }
}
