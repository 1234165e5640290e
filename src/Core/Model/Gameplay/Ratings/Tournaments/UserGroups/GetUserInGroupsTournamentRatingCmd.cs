/*
 * Asks the server for the user's group league tournament rating by prototype id alone; OnOk is
 * empty, so a successful reply changes no model state.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments.UserGroups
{
	using System;

	using Assets.Core.Model.Network.GameServer;

	public class GetUserInGroupsTournamentRatingCmd 
		: GameCmd< Int32, RatingOutput >
	{
		public GetUserInGroupsTournamentRatingCmd( Int32 prototypeId )
		{
			this.Init( 
				"Rating.GetUserInGroupLeagueTournamentRating", prototypeId );
		}

		protected override void OnOk( RatingOutput result )
		{
		}
	}
}
