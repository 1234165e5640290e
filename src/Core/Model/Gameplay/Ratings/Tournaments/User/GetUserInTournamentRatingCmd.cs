/*
 * Sends a user-in-tournament rating request keyed only by prototype id; OnOk is empty, so a
 * successful reply changes no model state.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.User
{
	using System;

	using Assets.Core.Model.Network.GameServer;

	public class GetUserInTournamentRatingCmd 
		: GameCmd< Int32, RatingOutput >
	{
		public GetUserInTournamentRatingCmd( Int32 prototypeId )
		{
			this.Init( "Rating.GetUserInTournamentRating", prototypeId );
		}

		protected override void OnOk( RatingOutput result )
		{
		}
	}
}
