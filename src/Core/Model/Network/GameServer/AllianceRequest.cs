/*
 * Alliance request that builds its DTO and JSON only when it is being sent, not in the
 * constructor.
 */
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Network.GameServer.Dto;
using Json;

namespace Assets.Core.Model.Network.GameServer
{
	public class AllianceRequest<TValue> : GameRequest<AllianceRequestDto>
	{
		private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		public TValue Value { get; private set; }

		public AllianceRequest (string method, TValue value) : base(method)
		{
			Value = value;
		}
		
		protected override void OnSending ()
		{
			// A DTO passed as the payload is only logged; it is still wrapped.
			if (Value is AllianceRequestDto)
			{
				Log.ErrorFormat("The value must not be AllianceRequestDto type: {0}", Value.GetType().Name);
			}
			
			var dto = typeof(TValue) == typeof(Void) 
				? new AllianceRequestDto() 
				: new AllianceRequestDto<TValue> {Value = Value};
			
			// Runs before the note lookup, which reads dto.AllianceId as this call leaves it.
			AppModel.ServerAllianceRequestResponse.InitRequestDto(dto);
			
			var note = AppModel.AllianceNotes[dto.AllianceId];
			// The request segment comes from the alliance note stored under that id.
			SetSegment(note.SegmentId);
			
			Dto = dto;
			Json = JsonMain.ToJsonStr(dto);
		}
	}
}
