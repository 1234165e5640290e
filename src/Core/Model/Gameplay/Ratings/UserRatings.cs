/*
 * Turns the server's per-category rating reply into a snapshot for one period. FromOutput picks
 * one of three private builders by period. Each builder creates a fresh instance, whose
 * constructor allocates the four category entries and stamps the server time. It then copies that
 * period's place and points from the matching UserRating of the reply. Callers get a new object on
 * every call rather than an updated one.
 */
namespace Assets.Core.Model.Gameplay.Ratings
{
	using System;
	
	public class UserRatingEntity
	{
		public long Points { get; set; }

		public int Place { get; set; }
	}

	public class UserRatings
	{
		/// <summary>
		/// Private, so instances come only from the builders; the entries are created here so the
		/// builders can assign into them directly.
		/// </summary>
		private UserRatings()
		{
			this.AttackerRating = new UserRatingEntity();
			this.DefenderRating = new UserRatingEntity();
			this.RobberRating = new UserRatingEntity();
			this.RaidsRating = new UserRatingEntity();
			
			// The build moment is taken from server time, not the device clock, and the private
			// setter means it is set only here.
			this.LastUpdateTime = AppModel.ServerTime.UtcNow;
		}

		public UserRatingEntity AttackerRating { get; private set; }

		public UserRatingEntity DefenderRating { get; private set; }

		public UserRatingEntity RobberRating { get; private set; }

		public UserRatingEntity RaidsRating { get; private set; }
		
		public DateTime? LastUpdateTime { get; private set; }

		/// <summary>
		/// For example, ThisWeek reads ThisWeekPlace and ThisWeekPoints from all four categories.
		/// The reply's four UserRating fields are dereferenced without checks, so a null category
		/// makes the builder throw a NullReferenceException.
		/// </summary>
		public static UserRatings FromOutput( 
			RatingPeriod period, UserRatingsOutput commandResult )
		{
			switch ( period )
			{
				case RatingPeriod.LastWeek:
					return FromOutputLastTime( commandResult );

				case RatingPeriod.ThisWeek:
					return FromOutputThisTime( commandResult );
					
				case RatingPeriod.AllTime:
					return FromOutputAllTime( commandResult );
					
				// Any other enum value, including a cast integer, throws here instead of returning
				// a partly filled snapshot.
				default:
					throw new ArgumentException( 
						"unknown rating period", "period" );
			}
		}

		private static UserRatings FromOutputAllTime( 
			UserRatingsOutput result )
		{
			var r = new UserRatings();
			
			r.AttackerRating.Place = result.AttackerRating.AllTimePlace;
			r.AttackerRating.Points = result.AttackerRating.AllTimePoints;
			r.DefenderRating.Place = result.DefenderRating.AllTimePlace;
			r.DefenderRating.Points = result.DefenderRating.AllTimePoints;
			r.RobberRating.Place = result.RobberRating.AllTimePlace;
			r.RobberRating.Points = result.RobberRating.AllTimePoints;
			r.RaidsRating.Place = result.RaidsRating.AllTimePlace;
			r.RaidsRating.Points = result.RaidsRating.AllTimePoints;

			return r;
		}
		
		private static UserRatings FromOutputThisTime( 
			UserRatingsOutput result )
		{
			var r = new UserRatings();
			
			r.AttackerRating.Place = result.AttackerRating.ThisWeekPlace;
			r.AttackerRating.Points = result.AttackerRating.ThisWeekPoints;
			r.DefenderRating.Place = result.DefenderRating.ThisWeekPlace;
			r.DefenderRating.Points = result.DefenderRating.ThisWeekPoints;
			r.RobberRating.Place = result.RobberRating.ThisWeekPlace;
			r.RobberRating.Points = result.RobberRating.ThisWeekPoints;
			r.RaidsRating.Place = result.RaidsRating.ThisWeekPlace;
			r.RaidsRating.Points = result.RaidsRating.ThisWeekPoints;

			return r;
		}
		
		private static UserRatings FromOutputLastTime( 
			UserRatingsOutput result )
		{
			var r = new UserRatings();
			
			r.AttackerRating.Place = result.AttackerRating.LastWeekPlace;
			r.AttackerRating.Points = result.AttackerRating.LastWeekPoints;
			r.DefenderRating.Place = result.DefenderRating.LastWeekPlace;
			r.DefenderRating.Points = result.DefenderRating.LastWeekPoints;
			r.RobberRating.Place = result.RobberRating.LastWeekPlace;
			r.RobberRating.Points = result.RobberRating.LastWeekPoints;
			r.RaidsRating.Place = result.RaidsRating.LastWeekPlace;
			r.RaidsRating.Points = result.RaidsRating.LastWeekPoints;

			return r;
		}
	}
}
