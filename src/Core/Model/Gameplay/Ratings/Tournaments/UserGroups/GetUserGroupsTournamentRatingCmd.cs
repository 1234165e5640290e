/*
 * Requests one league's group tournament rating, filling every Input field except AllianceId,
 * which stays zero; the base class stores the reply as all-time ratings.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.UserGroups
{
	using System;

	public class GetUserGroupsTournamentRatingCmd 
		: TournamentsRatingsCmd
	{
		public GetUserGroupsTournamentRatingCmd(
			Int32 prototypeId, 
			Int32 league, 
			Int32 groupId,
			Int32 count )
			: base(
				"Rating.GetUserGroupsTournamentRating", 
				new Input 
				{
					PrototypeId = prototypeId,
					League = league, 
					Count = count,
					GroupId = groupId
				} )
		{
		}
	}
}
