/*
 * Base for tournament rating requests: a subclass supplies a server command name and a filled
 * Input, and every successful reply goes to the ratings model.
 */
namespace Assets.Core.Model.Gameplay.Ratings.Tournaments
{
	using System;

	using Assets.Core.Model.Network.GameServer;

	using Json;

	public abstract class TournamentsRatingsCmd 
		: GameCmd<TournamentsRatingsCmd.Input, RatingOutput>
	{
		protected TournamentsRatingsCmd( string name, Input input )
		{
			this.Init( name, input );
		}

		/// <summary>
		/// Sealed, so every subclass stores its reply under the all-time period.
		/// </summary>
		protected sealed override void OnOk( RatingOutput result )
		{
			AppModel.Ratings.Update( 
				RatingPeriod.AllTime, result );
		}

		public class Input
		{
			[Json( "i" )]
			public Int32 PrototypeId;

			[Json( "a" )]
			public Int32 AllianceId;

			[Json( "l" )]
			public Int32 League;

			[Json( "c" )]
			public Int32 Count;

			[Json( "g" )]
			public Int32 GroupId;
		}
	}
}
