/*
 * Parses an alliance reply, using the bare DTO when TValue is Void. It then passes the DTO to
 * ServerAllianceRequestResponse and keeps the boolean result as FullAllianceRefresh.
 */
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Network.GameServer
{
	public class AllianceResponse<TValue> : GameResponse<AllianceResponseDto>
	{
		public bool FullAllianceRefresh { get; private set; }

		public TValue Value { get; private set; }
		
		protected override void OnJsonOk ()
		{
			if (typeof(TValue) == typeof(Void))
			{
				this.ParseJson<AllianceResponseDto>();
			}
			else
			{
				var dto = this.ParseJson<AllianceResponseDto<TValue>>();
				Value = dto.Value;
			}
			
			FullAllianceRefresh = AppModel.ServerAllianceRequestResponse.ProcessResponseDto(Dto);
		}
	}
}
