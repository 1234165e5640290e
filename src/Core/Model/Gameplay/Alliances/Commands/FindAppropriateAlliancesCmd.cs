/*
 * Asks the server for alliances suited to a user's level and language, with a start position and a
 * count in the request. The reply holds one search item per alliance plus the matching alliance
 * notes, and OnOk merges the notes into the shared notes cache.
 */
using System.Collections.Generic;
using Assets.Core.Model.Common.Settings;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Alliances.Commands
{
	public class FindAppropriateAlliancesCmd : GameCmd<FindAppropriateAlliancesCmd.Input, FindAppropriateAlliancesCmd.Output>
	{
		public FindAppropriateAlliancesCmd(int userLevel, Language language, int fromPosition, int count)
		{
			Init("Alliance.FindAppropriateAlliances", new Input
			{
				UserLevel = userLevel,
				AllianceLanguage = language,
				FromPosition = fromPosition,
				Count = count,
			});
		}

		protected override void OnOk(Output result)
		{
			// A null reply leaves the cache untouched. Search items are never cached and stay only
			// in the reply.
			if (result != null)
				AppModel.AllianceNotes.Update(result.AllianceNotes);
		}

		public class Input
		{
			[JsonAttribute("l")]
			public int UserLevel;
			[JsonAttribute("a")]
			public Language AllianceLanguage;
			[JsonAttribute("f")]
			public int FromPosition;
			[JsonAttribute("c")]
			public int Count;
		}

		public class Output
		{
			[JsonAttribute("a")]
			public List<AllianceSearchItem> AllianceSearchItems;
			[JsonAttribute("n")]
			public List<AllianceNote> AllianceNotes;
		}

		/// <summary>
		/// One result row. It carries its own SegmentId alongside the vacancy, academy, language,
		/// rating and level fields.
		/// </summary>
		public class AllianceSearchItem
		{
			[JsonAttribute("i")]
			public long AllianceId;
			[JsonAttribute("s")]
			public int SegmentId;
			[JsonAttribute("f")]
			public int VacanciesCount;
			[JsonAttribute("n")]
			public bool NewMembersEnabled;
			[JsonAttribute("e")]
			public bool AcademyEnabled;
			[JsonAttribute("v")]
			public int AcademyVacanciesCount;
			[JsonAttribute("l")]
			public int AcademyMinUserLevel;
			[JsonAttribute("a")]
			public Language Language;
			[JsonAttribute("r")]
			public int RatingPosition;
			[JsonAttribute("p")]
			public string LeaderPictureUrl;
			[JsonAttribute("g")]
			public int RequiredMemberLevel;
		}
	}
}
