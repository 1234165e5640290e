/*
 * Builds a User from a JSON string whose g and s keys hold game and social data; User and UserId
 * stay null and 0 until Initialize runs.
 */
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.Model.Gameplay.Users.Data;
using Json;

namespace Assets.Core.Model.Gameplay
{
	public class DemoUserManager
	{
		public User User { get; private set; }
		public long UserId { get; private set; }

		public DemoUserManager()
		{
		}

		public void Initialize(string userJson,long userId)
		{
			var user = userJson.FromJsonStr<DemoUser>();
			User = new User(userId, user.SocialData, user.GameData); 
			UserId = userId;
		}

		public class DemoUser
		{
			[JsonAttribute("g")]
			public UserGameData GameData;
			[JsonAttribute("s")]
			public UserSocialData SocialData;
		}
	}
}
