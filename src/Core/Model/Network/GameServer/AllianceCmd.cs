/*
 * Three alliance command bases that differ only in their payload and result types: no input, typed
 * input, or typed input and output. Each Init builds an AllianceRequest and stores it as Request.
 * The two-type variant passes Response.Value to OnOkFull or OnOkPartial overloads, which
 * BaseAllianceCmd picks by the response's refresh flag.
 */
namespace Assets.Core.Model.Network.GameServer
{
	public class AllianceCmd : BaseAllianceCmd<Void, Void>
	{
		public AllianceCmd ()
		{
			
		}
		
		protected AllianceRequest<Void> Init (string method)
		{
			var request = new AllianceRequest<Void>(method, null);
			Request = request;
			return request;
		}
	}

	public class AllianceCmd<TIn> : BaseAllianceCmd<TIn, Void>
	{
		public AllianceCmd ()
		{
			
		}
		
		protected AllianceRequest<TIn> Init (string method, TIn data)
		{
			var request = new AllianceRequest<TIn>(method, data);
			Request = request;
			return request;
		}
	}

	public class AllianceCmd<TIn, TOut> : BaseAllianceCmd<TIn, TOut>
	{
		public AllianceCmd ()
		{
			
		}

		protected AllianceRequest<TIn> Init (string method, TIn data)
		{
			var request = new AllianceRequest<TIn>(method, data);
			Request = request;
			return request;
		}
		
		protected virtual void OnOkFull (TOut output)
		{
			
		}
		
		
		protected virtual void OnOkPartial (TOut output)
		{
			
		}

		protected sealed override void OnOkFull ()
		{
			OnOkFull(Response.Value);
		}
		
		protected sealed override void OnOkPartial ()
		{
			OnOkPartial(Response.Value);
		}
	}
}
