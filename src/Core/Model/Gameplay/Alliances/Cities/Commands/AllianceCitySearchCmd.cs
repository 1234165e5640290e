/*
 * Requests one page of a server-side city search. The constructor reads the user's own city level
 * under a read guard and sends it with the search level, sort order, direction, start index and
 * count. On success the returned location and alliance notes are merged into the app-wide caches.
 * OnOk does not use CitySearchItems or LastIndex. Json attributes give each field its one-letter
 * wire key.
 */
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Network.GameServer;
using Json;
using System.Collections.Generic;

namespace Assets.Core.Model.Gameplay.Alliances.Cities.Commands
{
	/// <summary>
	/// One search result row as sent by the server.
	/// </summary>
	public class CitySearchItem
	{
		[Json("i")]
		public long CityId;

		[Json("a")]
		public long AllianceId;
        
		[Json("m")]
		public MapPos CityMapPos;

		[Json("l")]
		public int Level;

		[Json("x")]
		public double Influence;

		[Json("r")]
		public Dictionary<long, int> RelationsByAllianceId;

		[Json("z")]
		public int Revision;

		[Json("s")]
		public int SegmentId;
	}

	public class AllianceCitySearchCmd : GameCmd<AllianceCitySearchCmd.Input, AllianceCitySearchCmd.Output>
	{
		public AllianceCitySearchCmd(int searchLevel, OrderTypeId orderTypeId, bool desc, int startIndex, int count)
		{
			// The level is copied inside the using block so the read guard is released before Init
			// runs.
			int cityLevel;
			using (var user = AppModel.ReadUser())
				cityLevel = user.Alliance.City.Level;

			Init("CitySearch", new Input
			{
				CityLevel = cityLevel,
				SearchLevel = searchLevel,
				OrderTypeId = orderTypeId,
				Desc = desc,
				StartIndex = startIndex,
				Count = count
			});
		}

		protected override void OnOk(Output result)
		{
            // A null result merges nothing.
            if (result == null)
                return;
            
			AppModel.LocationNotes.Update(result.LocationNotes);
			AppModel.AllianceNotes.Update(result.AllianceNotes);
		}

		public class Input
		{
			[Json("k")]
			public int CityLevel;

			[Json("l")]
			public int SearchLevel;

			[Json("o")]
			public OrderTypeId OrderTypeId;

			[Json("d")]
			public bool Desc;

			[Json("s")]
			public int StartIndex;

			[Json("e")]
			public int Count;
		}

		public class Output
		{
			[Json("c")]
			public CitySearchItem[] CitySearchItems;

			[Json("a")]
			public List<AllianceNote> AllianceNotes;

			[Json("l")]
			public List<LocationNote> LocationNotes;

			[Json("m")]
			public int LastIndex;
		}
	}
}
