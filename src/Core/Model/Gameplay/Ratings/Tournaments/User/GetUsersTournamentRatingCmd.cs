/*
 * Requests one league's tournament rating list by prototype id, league and count; AllianceId and
 * GroupId stay zero, and the base stores the reply as all-time ratings.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.User
{
	using System;

	public class GetUsersTournamentRatingCmd 
		: TournamentsRatingsCmd
	{
		public GetUsersTournamentRatingCmd(
			Int32 prototypeId, 
			Int32 league, 
			Int32 count )
			: base( 
				"Rating.GetUsersTournamentRating", 
				new Input
				{
					PrototypeId = prototypeId,
					League = league,
					Count = count
				} )
		{
		}
	}
}
