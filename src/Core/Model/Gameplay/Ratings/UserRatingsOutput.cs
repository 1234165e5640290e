/*
 * JSON shapes of the user rating reply: one UserRating per category, each holding points and place
 * for last week, this week and all time. The one-letter keys must match the server, and each class
 * has its own key set, so "a" means different fields in the two classes.
 */
namespace Assets.Core.Model.Gameplay.Ratings
{
	using Json;

	public class UserRatingsOutput
	{
		[Json( "a" )]
		public UserRating AttackerRating;

		[Json( "d" )]
		public UserRating DefenderRating;

		[Json( "r" )]
		public UserRating RobberRating;

		[Json( "b" )]
		public UserRating RaidsRating;
	}

	public class UserRating
	{
		[Json( "o" )]
		public long LastWeekPoints;

		[Json( "a" )]
		public int LastWeekPlace;
		
		[Json( "n" )]
		public long AllTimePoints;

		[Json( "e" )]
		public int AllTimePlace;

		[Json( "p" )]
		public long ThisWeekPoints;

		[Json( "l" )]
		public int ThisWeekPlace;
	}
}
