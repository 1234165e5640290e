/*
 * Game command with a typed request payload whose response carries no typed result; Init stores
 * the request.
 */
namespace Assets.Core.Model.Network.GameServer
{
	public abstract class GameCmdNoResult<TIn> : BaseGameCmd<GameRequest<TIn>, GameResponse>
	{
		protected GameCmdNoResult ()
		{
			
		}
		
		protected GameRequest<TIn> Init (string method, TIn data)
		{
			var request = new GameRequest<TIn>(method, data);
			Request = request;
			return request;
		}
	}
}
