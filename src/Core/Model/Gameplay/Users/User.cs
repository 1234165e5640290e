using Json;

namespace Assets.Core.Model.Gameplay.Users
{
	/// <summary>
	/// Represents the authenticated user.
	/// </summary>
	public class User
	{
		/// <summary>
		/// The single-letter Json keys are the serialized names. Renaming them breaks reading data
		/// written with the old keys.
		/// </summary>
		public User(long id, Data.UserSocialData socialData, Data.UserGameData gameData)
		{
			Id = id;
			SocialData = socialData;
			GameData = gameData;
		}

		/// <summary>
		/// The unique user ID.
		/// </summary>
		[Json("i")]
		public long Id { get; private set; }

		/// <summary>
		/// Contains all the data received from the social networks.
		/// </summary>
		[Json("s")]
		public Data.UserSocialData SocialData { get; private set; }

		/// <summary>
		/// Contains the game data like experience, resources, construction workers status and etc.
		/// </summary>
		[Json("g")]
		public Data.UserGameData GameData { get; private set; }
	}
}
