/*
 * Two base classes for auth server commands, one with an input payload and one without. A derived
 * command calls Init once to build its request, which is stored in Request and also returned.
 */
namespace Assets.Core.Model.Network.AuthServer
{
	public abstract class AuthCmd<TIn, TOut> : BaseAuthCmd<AuthRequest<TIn>, AuthResponse<TOut>>
	{
		protected AuthCmd() { }

		protected AuthRequest<TIn> Init(string method, TIn data)
		{
			var request = new AuthRequest<TIn>(method, data);
			Request = request;
			return request;
		}
	}

	public abstract class AuthCmd<TOut> : BaseAuthCmd<AuthRequest, AuthResponse<TOut>>
	{
		protected AuthCmd() { }

		protected AuthRequest Init(string method)
		{
			var request = new AuthRequest(method);
			Request = request;
			return request;
		}
	}
}
