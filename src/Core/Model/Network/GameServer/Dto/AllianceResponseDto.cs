/*
 * JSON shape of alliance replies under short keys: refresh timeouts in milliseconds, the name,
 * game data, known data and per-user troop statistics keyed by long ids, both current and for last
 * week. A two-level map holds tower unit statistics, and the generic subclass adds a result under
 * "o".
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Json;

namespace Assets.Core.Model.Network.GameServer.Dto
{
	public class AllianceResponseDto
	{
		[JsonAttribute("e")]
		public long RefreshTimeoutMs;
		
		[JsonAttribute("f")]
		public long RefreshUserNoteTimeoutMs;
		
		[JsonAttribute("n")]
		public string Name;
		
		[JsonAttribute("d")]
		public AllianceGameData AllianceGameData;
		
		[JsonAttribute("w")]
		public KnownAllianceData KnownAllianceData;

		[JsonAttribute("m")]
		public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats;

		[JsonAttribute("b")]
		public Dictionary<long, AllianceUserTroopsStats> UserTroopsStatsLastWeek;

		[JsonAttribute("z")]
		public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUnitsStats;
	}
	
	public class AllianceResponseDto<T> : AllianceResponseDto
	{
		[JsonAttribute("o")]
		public T Value;
	}
}
