/*
 * Fetches an alliance's full page from the segment stored in its note, with HTTP failover
 * disabled, and caches the member user notes from the reply. The rest of the reply, such as the
 * troop stats per tower and per user, is left in Output for the caller to read.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Data;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.Model.Network.HttpServer.Failover;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	//Запрос посмотреть альянс
	public class GetAllianceCmd : GameCmd<long, GetAllianceCmd.Output>
	{
		public GetAllianceCmd(AllianceNote note)
		{
			Note = note;
			Init("GetAlliance", note.Id).SetSegment(note.SegmentId);
			SetFailover(HttpFailover.Disabled);
		}

		/// <summary>
		/// The note used to build the request, exposed so code handling the reply can see which
		/// alliance was requested.
		/// </summary>
		public AllianceNote Note { get; private set; }
		
		protected override void OnOk(Output result)
		{
			// Only UserNotes are merged into shared state here. AllianceData, KnownAllianceData
			// and the stats dictionaries are not applied by this command.
			AppModel.UserNotes.Update(result.UserNotes);
		}

		public class Output
		{
			[JsonAttribute("i")]
			public long AllianceId;
			[JsonAttribute("n")]
			public string Name;
			[JsonAttribute("d")]
			public AllianceGameData AllianceData;
			[JsonAttribute("u")]
			public List<UserNote> UserNotes;
			[JsonAttribute("p")]
			public int RatingLevelPos;
			[JsonAttribute("v")]
			public double RatingValue;
			[JsonAttribute("w")]
			public KnownAllianceData KnownAllianceData;
			[JsonAttribute("z")]
			public Dictionary<long, Dictionary<long, AllianceUserTroopsStats>> TowerUnitsStats;
			[JsonAttribute("m")]
			public Dictionary<long, AllianceUserTroopsStats> UserTroopsStats;
			[JsonAttribute("b")]
			public Dictionary<long, AllianceUserTroopsStats> UserTroopsStatsLastWeek;
		}
	}
}
