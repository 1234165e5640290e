/*
 * Auth-server command whose request wraps a typed payload inside an AuthRequestDto and whose
 * response unwraps a typed value from an AuthResponseDto. A subclass calls Init to set Request,
 * the base command sends it, and on success the sealed OnOk passes Response.Value to the typed
 * OnOk override. When the payload or result type is Void, the plain DTO without the "o" field is
 * used instead.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Network.AuthServer.Dto;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Network.AuthServer
{
	public class AuthExtCmd<TIn, TOut> : BaseAuthCmd<AuthExtRequest<TIn>, AuthExtResponse<TOut>>
	{
		public AuthExtCmd ()
		{
			
		}

		protected AuthExtRequest<TIn> Init (string method, TIn data)
		{
			var request = new AuthExtRequest<TIn>(method, data);
			Request = request;
			return request;
		}
		
		protected virtual void OnOk (TOut output)
		{
			
		}

		protected sealed override void OnOk ()
		{
			OnOk(Response.Value);
		}
	}

	public class AuthExtRequest<TValue> : AuthRequest<AuthRequestDto>
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public TValue Value { get; private set; }

		public AuthExtRequest (string method, TValue value) : base(method)
		{
			Value = value;


			// A DTO passed as the payload is only logged; construction goes on and wraps it
			// anyway.
			if (Value is AuthRequestDto)
			{
				Log.ErrorFormat("The value must not be RequestDto type: {0}", Value.GetType().Name);
			}
			
			var dto = typeof(TValue) == typeof(Void) 
				? new AuthRequestDto() 
				: new AuthRequestDto<TValue> {Value = Value};

			Dto = dto;
		}
		
		protected override void OnSending ()
		{
			Json = JsonMain.ToJsonStr(Dto);
		}
	}

	public class AuthExtResponse<TValue> : AuthResponse<AuthResponseDto>
	{
		public TValue Value { get; private set; }

		protected override void OnJsonOk ()
		{
			if (typeof(TValue) == typeof(Void))
			{
				this.ParseJson<AuthResponseDto>();
			}
			else
			{
				var dto = this.ParseJson<AuthResponseDto<TValue>>();
				Value = dto.Value;
			}
		}
	}
}
