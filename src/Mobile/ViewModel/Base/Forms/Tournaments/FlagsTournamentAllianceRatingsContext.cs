/*
 * Specializes the alliance ratings context for the flags tournament. League ids are treated as
 * 1-based and mapped to 0-based list indexes, and every drop-down choice maps to the single
 * `AllianceLeagueOriginalId` rating. Each league's top-users amount comes from its bonus scale.
 * After a rating loads, it gathers alliance city ids from the rating items and requests their
 * location notes, blocking the UI during the request and marking the context dirty on success.
 */
using System.Collections.Generic;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Ratings;
using Assets.Core.Model.Gameplay.Ratings.Tournaments.Alliance;
using Assets.Core.Model.Network.GameServer;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using UserEditState = Assets.Core.Model.Network.GameServer.UserEditState;
using Assets.Mobile.ViewModel.Base.Controls.DropDown;
using Assets.Mobile.ViewModel.Base.Forms.AllianceMissionForm;
using JetBrains.Annotations;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Quests.Completions;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using System.Linq;
using Assets.Core.Dependencies.Utility;
using System;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Collections;

namespace Assets.Mobile.ViewModel.Base.Forms.Tournaments
{
	public class FlagsTournamentAllianceRatingsContext : TournamentAllianceRatingsContext
	{
		protected override int GetGlobalMissionLeagueIdInList(int leagueId)
		{
			// League 1 maps to index 0; a league id of 0 or below clamps to 0, e.g. 0 → -1 → 0.
			int index = leagueId - 1;
			return index >= 0 ? index : 0;
		}

		protected override int ConvertDropDownIndexIntoRatingId(int val)
		{
			// The drop-down value is ignored.
			return AllianceLeagueOriginalId;
		}

		protected override int GetLeagueTopUsersAmount(List<BonusScale> leaguesRatingsBonuses, int leagueId)
		{
			int index = leagueId - 1;

			// A null bonus list or a league id of 0 or below yields 0.
			if (leaguesRatingsBonuses == null || index < 0)
			{ return 0; }

			// League ids past the list clamp to the last scale, e.g. 3 scales and league 5: index
			// 4 becomes 2.
			if (index >= leaguesRatingsBonuses.Count)
			{ index = leaguesRatingsBonuses.Count - 1; }

			var topUsersAmountArray = leaguesRatingsBonuses[index].Items.Keys;

			// Takes the last key of that league's bonus scale, cast to int.
			return (int)topUsersAmountArray[topUsersAmountArray.Count - 1];
		}

		protected override void OnRatingLoaded(List<RatingItem> ratingItems, int prototypeId)
		{
			UpdateLocationNotes(Helpers.TournamentHelper.UpdateAllianceCityidList(ratingItems, null));
		}
		private void UpdateLocationNotes(List<long> idList)
		{
			// A null or empty id list sends no request and shows no waiting view.
			if (idList.IsNullOrEmpty())
			{ return; }

			var cmd = new GetLocationNotesCmd(idList);
			// Starting blocks the UI and sets `IsLoading`; Finished undoes both; only a successful
			// result calls `MarkAsDirty` so the view refreshes with the notes.
			cmd.IfStarting(cmd2 =>
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Blocked);
				IsLoading = true;
			})
			.IfFinished(cmd2 =>
			{
				AppViewModel.WaitingView.SetWaitingView(UserEditState.Unblocked);
				IsLoading = false;
			})
			.IfOk(cmd2 =>
			{
				MarkAsDirty();
			})
			.Execute();
		}
	}
}
