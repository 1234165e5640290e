/*
 * Builds the ratings list of one alliance mission from its points per user. SetMissionId picks the
 * mission and marks the context dirty. Each refresh, also run on mission changes, joins the points
 * to current members, orders the rows and numbers them.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using System.Linq;

namespace Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm
{
    /// <summary>
    /// Ratings tab of an alliance mission: the members who contributed, most points first.
    /// </summary>
    public class AllianceMissionRatings : RefreshableContext
    {
        /// <summary>
        /// Stays 0 until SetMissionId is called.
        /// </summary>
        long                            _missionId;

        public readonly ContextList<AllianceMissionRatingItemContext> Members = new ContextList<AllianceMissionRatingItemContext>();
        public readonly BoolProperty    IsEmpty = new BoolProperty();

        public void SetMissionId(long missionId)
        {
            _missionId                  = missionId;
            // Marks the context dirty so the next refresh reads the newly chosen mission, even if
            // no mission event has fired.
            MarkAsDirty();
        }

        protected override void Subscribe(UserReadGuard user)
        {
            Subscriber.Enable(user.Alliance.Missions.OnChanged);
        }

        protected override void Refresh(UserReadGuard user)
        {
            var mission                 = user.Alliance.Missions.GetAllianceMission(_missionId);

            // A mission that is not loaded leaves the list as it was.
            if(mission == null)
                return;

            // Points of members who left the alliance are not listed, since their rank is unknown.
            var ratings                 = mission.ValueByUser == null
                ? Enumerable.Empty<AllianceMissionRatingItemContext.Params>()
                : mission.ValueByUser
                    .Select(p => new { Points = p.Value, Member = user.Alliance.Membership.Members.FirstOrDefault(m => m.UserId == p.Key) })
                    .Where(r => r.Member != null)
                    .OrderByDescending(r => r.Points)
                    .Select(r => new AllianceMissionRatingItemContext.Params
                    {
                        UserId          = r.Member.UserId,
                        Points          = r.Points,
                        Rank            = r.Member.RankId,
                        IsYou           = r.Member.UserId == AppModel.UserId
                    });

            Members.Set(ratings);
            // Indexes follow the sorted order. For points 50, 120 and 80, the rows become 120 at
            // 0, 80 at 1 and 50 at 2.
            for (var i = 0; i < Members.Count; i++)
                Members.List[i].SetIndex(i);

            // The list is also empty when the mission has no points per user or when none of its
            // contributors is still a member.
            IsEmpty.Set(Members.Count == 0);
        }
    }
}
