/*
 * Runs the "PostSignIn" game-server command and applies whichever parts of its result are present
 * to the model. Radar map data goes into the edited user's locations. The user's own ratings go
 * into the ratings model, along with prize lists keyed by int. Each part is checked for null on
 * its own, so the response may carry any subset, and a null result changes nothing.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;
using System.Collections.Generic;
using System.Reflection;

namespace Assets.Core.Model.Gameplay.Login.Commands
{
	public class PostSignInCmd : GameCmd<PostSignInCmd.Output>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public PostSignInCmd()
		{
			Init("PostSignIn");
		}

		protected override void OnOk(Output result)
		{
			if (result == null) return;
			// Every update runs inside one user edit scope, which is disposed after the last part
			// is applied.
			using (var user = AppModel.EditUser())
			{
				if (result.RadarResult != null)
				{
					// The radar level is read from the user's sector before the update; fromCache
					// is false because this data comes straight from the server response.
					var radarLevel = user.Sector.GetRadarLevel();
					user.Locations.UpdateRadarLocations(radarLevel, result.RadarResult, fromCache: false);
				}
				if (result.RatingResult != null)
				{
					AppModel.Ratings.Update(AppModel.UserId, result.RatingResult);
				}
				if (result.RatingPrizes != null)
				{
					foreach (var prizes in result.RatingPrizes)
					{
						AppModel.Ratings.UpdatePrizes(prizes.Key, prizes.Value);
					}
				}
			}
		}

		protected override void OnError(FaultDto faultDto)
		{
			if (!ExplicitlyAborted) Log.WarnFormat("{0}: ERROR, FaultDto - {1}\n{2}/{3}", Request.Tag, Response.FaultDto.ToString(), GameServerConnectionStatus.ErrorsInRaw, 3);
		}

		public class Output
		{
			[JsonAttribute("m")]
			public MapOutput RadarResult;
			[JsonAttribute("r")]
			public UserRatingsOutput RatingResult;
			[JsonAttribute("p")]
			public Dictionary<int, List<UserPrize>> RatingPrizes;
		}
	}
}
