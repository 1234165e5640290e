/*
 * Game commands whose result is the whole parsed response DTO, with or without a typed request
 * payload. A subclass calls Init with the server method to set Request, and the sealed OnOk passes
 * Response.Dto to the abstract typed OnOk.
 */
namespace Assets.Core.Model.Network.GameServer
{
	public abstract class GameCmd<TOut> : BaseGameCmd<GameRequest, GameResponse<TOut>>
	{
		protected GameCmd ()
		{
			
		}
		
		protected GameRequest Init (string method)
		{
			var request = new GameRequest(method);
			Request = request;
			return request;
		}

		protected abstract void OnOk (TOut result);

		protected sealed override void OnOk ()
		{
			OnOk(Response.Dto);
		}
	}
	
	public abstract class GameCmd<TIn, TOut> : BaseGameCmd<GameRequest<TIn>, GameResponse<TOut>>
	{
		protected GameCmd ()
		{
			
		}

		protected GameRequest<TIn> Init (string method, TIn data)
		{
			var request = new GameRequest<TIn>(method, data);
			Request = request;
			return request;
		}
		
		protected abstract void OnOk (TOut result);

		protected sealed override void OnOk ()
		{
			OnOk(Response.Dto);
		}
	}
}
