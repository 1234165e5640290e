/*
 * Common alliance request fields: the alliance id under "i" and the known revision under "r"; the
 * generic subclass adds the payload under "o".
 */
using Json;

namespace Assets.Core.Model.Network.GameServer.Dto
{
	public class AllianceRequestDto
	{
		[JsonAttribute("i")]
		public long AllianceId;
		
		[JsonAttribute("r")]
		public long KnownAllianceRevision;
	}
	
	public class AllianceRequestDto<T> : AllianceRequestDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
