/*
 * Describes a game-server request for notes on the given user, alliance and location ids, with
 * three option flags, all packed into one-letter JSON keys. When a reply arrives, OnOk passes each
 * of the three returned note lists to the matching AppModel note store.
 */
using System.Collections.Generic;
using Assets.Core.Model.Gameplay.Alliances.Notes;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Users.Notes;
using Assets.Core.Model.Network.GameServer;
using Json;

namespace Assets.Core.Model.Gameplay.Common
{
	public class GetNotesCmd : GameCmd<GetNotesCmd.Input, GetNotesCmd.Output>
	{
		/// <summary>
		/// The occupants flag defaults to false, while the alliance-owner and matching-alliance
		/// flags default to true.
		/// </summary>
		public GetNotesCmd(List<long> userIds, List<long> alliancesIds, List<long> locationIds, bool withOccupatns = false, bool withAllianceOwners = true, bool withAllMatchingAlliances = true)
		{
			const string method = "UserNoteManager.GetNotes";

			var input = new Input
			{
				UserIds = userIds,
				AllianceIds = alliancesIds,
				LocationIds = locationIds,
				WithAllMatchingAlliances = withAllMatchingAlliances,
				WithAllianceOwners = withAllianceOwners,
                WithOccupants = withOccupatns
            };

			Init(method, input);
		}

		/// <summary>
		/// Runs with the deserialized reply and updates the user, alliance and location note stores
		/// in that order. How a null list is handled is left to each store's Update.
		/// </summary>
		protected override void OnOk(Output result)
		{
			AppModel.UserNotes.Update(result.UserNotes);
			AppModel.AllianceNotes.Update(result.AllianceNotes);
			AppModel.LocationNotes.Update(result.LocationNotes);
		}


		public class Input
		{
			[JsonAttribute("u")]
			public List<long> UserIds;

			[JsonAttribute("a")]
			public List<long> AllianceIds;

			[JsonAttribute("l")]
			public List<long> LocationIds;

			[JsonAttribute("o")]
			public bool WithOccupants;

			[JsonAttribute("w")]
			public bool WithAllianceOwners;

			[JsonAttribute("m")]
			public bool WithAllMatchingAlliances;
		}

		public class Output
		{
			[JsonAttribute("u")]
			public List<UserNote> UserNotes;

			[JsonAttribute("a")]
			public List<AllianceNote> AllianceNotes;

			[JsonAttribute("l")]
			public List<LocationNote> LocationNotes;
		}
	}
}
