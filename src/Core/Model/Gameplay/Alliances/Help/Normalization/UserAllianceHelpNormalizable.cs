/*
 * Gives the normalizer the next alliance help event. It scans the user's requests in states before
 * Completed. It collects ids whose ValidTill has passed, or resource requests whose confirmed
 * resources cover the request. The ids are wrapped in an expiry event at the given time. Null is
 * returned when nothing qualifies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Normalization;

namespace Assets.Core.Model.Gameplay.Alliances.Help.Normalization
{
  public class UserAllianceHelpNormalizable : INormalizable
  {
    /// <summary>
    /// Shared instance; the class keeps no state.
    /// </summary>
    public static readonly UserAllianceHelpNormalizable Instance = new UserAllianceHelpNormalizable();

    public INEvent GetNextEvent(UserEditGuard user, DateTime time)
    {
      var requestIds = GetExpiredRequestIds(user, time);
      // An empty set also yields null, so no event is raised when no request qualifies.
      return EnumerableUtility.IsNullOrEmpty(requestIds) ? null : new NEventAllianceHelpProcessExpiredUserRequests(time, requestIds);
    }

    private static HashSet<long> GetExpiredRequestIds(UserEditGuard user, DateTime time)
    {
      var requests = user.Alliance.Help.GetUserRequests();
      if (EnumerableUtility.IsNullOrEmpty(requests))
        return null;
      var result = new HashSet<long>();
      // This relies on enum order. States at or after Completed are never
      // collected.
      foreach (var request in requests.Where(r => r.State < AllianceHelpRequestState.Completed))
      {
        // A ValidTill equal to the time already counts as expired. Such a request skips the type
        // check.
        if (request.ValidTill != null && request.ValidTill.Value <= time)
        {
          result.Add(request.Id);
          continue;
        }
        switch (request.TypeId)
        {
          case AllianceHelpRequestTypeId.Resources:
            // A resource request is collected before its ValidTill once confirmed resources are at
            // least the requested ones.
            if (request.ResourcesInfo.ResourcesConfirmed.GreaterOrEquals(request.ResourcesInfo.ResourcesRequested))
            {
              result.Add(request.Id);
            }
            break;
        }
      }
      return result;
    }
  }
}
