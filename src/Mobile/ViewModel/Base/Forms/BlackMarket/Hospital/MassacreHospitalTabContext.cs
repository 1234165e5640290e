/*
 * Hospital tab for troops lost in the tower massacre tournament. Each Refresh first records
 * whether a TowerMassacre tournament is running, and that flag decides whether losses are free,
 * which item list is built and whether the form closes. The form closes when no tournament runs
 * and no massacre losses remain. Resurrection goes through a purchase check only while the
 * tournament runs and the regular troop set is not empty; otherwise the free set is sent.
 * _commandInProgress drops further requests while a resurrection command is running.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.Model.Gameplay.Quests.Data;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Commands;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using System;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Base.Forms.BlackMarket.Hospital {

	public class MassacreHospitalTabContext : HospitalTabContext {

		/// <summary>
		/// True from the command's start until it finishes. While it is set, both resurrection
		/// entry points return without doing anything.
		/// </summary>
		private bool _commandInProgress;
		/// <summary>
		/// Cached by Refresh and read by CheckFreeLooses, SetHospitalItems and the
		/// GetItemParamsList call, so it always reflects the most recent refresh.
		/// </summary>
		private bool _isMassacreIsInProgress;

		public readonly BoolProperty IsEmpty = new BoolProperty();
		public readonly BoolProperty IsMassacreIsInProgress = new BoolProperty();

		/// <summary>
		/// Quest state changes are watched only while a tournament exists. Loss changes are always
		/// watched.
		/// </summary>
		protected override void Subscribe(UserReadGuard user) {
			var tournament = user.GlobalEvents.GetFirstTournament(TournamentStatsType.TowerMassacre, true);

			if (tournament != null) {
				Subscriber.Enable(user.Quests.QuestStateChanged, tournament);
			}

			Subscriber.Enable(user.Troops.OnLossesChanged);
		}

		protected override void Refresh(UserReadGuard user) {
			var tournament = user.GlobalEvents.GetFirstTournament(TournamentStatsType.TowerMassacre, true);

			// Stored before base.Refresh so that any override the base call reaches sees this
			// refresh's value rather than the previous one.
			_isMassacreIsInProgress = tournament != null;

			base.Refresh(user);

			IsMassacreIsInProgress.Set(_isMassacreIsInProgress);
			IsEmpty.Set(user.Troops.IsMassacreLoosesEmpty);

			// When the tournament has ended and no losses remain, the tab has nothing to show, so
			// the form closes.
			if (!_isMassacreIsInProgress && user.Troops.IsMassacreLoosesEmpty) {
				AppViewModel.Forms.Close();
			}
		}

		/// <summary>
		/// Massacre losses count as free to revive only after the tournament is over.
		/// </summary>
		protected override bool CheckFreeLooses(UserReadGuard user) {
			return !_isMassacreIsInProgress;
		}

		/// <summary>
		/// Each row is wired back to this tab. A refresh request marks the tab dirty and
		/// resubscribes. An expired row timer closes the form.
		/// </summary>
		protected override void SetHospitalItems(UserReadGuard user) {
			HospitalItems.GetSetter(GetItemParamsList(user, user.Troops.MassacreLosses, !_isMassacreIsInProgress)).Set<MassacreHospitalListItemContext>(user);

			if (HospitalItems != null) {
				foreach (var ctx in HospitalItems) {
					var massacreCtx = (MassacreHospitalListItemContext)ctx;
					massacreCtx.MassacreInfo.OnRefreshRequired += MarkAsDirtyAndResubscribe;
					massacreCtx.MassacreInfo.OnTimerFinished += AppViewModel.Forms.Close;
				}
			}
		}

		protected override DateTime? GetReviveMaxExripationTime(UserReadGuard user) {
			return user.Troops.GetReviveMaxExripationTime(user.Troops.MassacreLosses);
		}

		protected override string GetTimeString(UserReadGuard user) {
			return string.Empty;
		}

		/// <summary>
		/// With no massacre losses, a single placeholder row, marked as first and empty, is
		/// returned so the list shows an empty state.
		/// </summary>
		protected override IEnumerable<HospitalListItemContext.Params> GetItemParamsList(UserReadGuard user, List<TroopsLosses> losses, bool isFree) {
			if (user.Troops.IsMassacreLoosesEmpty) {
				return new[] { new HospitalListItemContext.Params { IsFirstElement = true, IsEmpty = true } };
			} else {
				return base.GetItemParamsList(user, losses, isFree);
			}
		}

		/// <summary>
		/// The tournament is read fresh here instead of from the cached flag. Example: the
		/// tournament is running and regularResurrection has troops, so the purchase check runs for
		/// ResurrectionCost and sends regularResurrection only on OK. In every other case
		/// freeResurrection is sent.
		/// </summary>
		protected override void CallRessurectionCmd(Troops freeResurrection, Troops regularResurrection) {
			if (_commandInProgress) {
				return;
			}

			bool isMassacreInProgress;

			using (var user = AppModel.ReadUserOrUseCurrent()) {
				isMassacreInProgress = user.GlobalEvents.GetFirstTournament(TournamentStatsType.TowerMassacre, true) != null;
			}

			if (isMassacreInProgress && regularResurrection != null && !regularResurrection.IsEmpty) {
				MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params {
					Price = ResurrectionCost,
					OnOkCallback = () => CallMassacreResurectionCmd(regularResurrection)
				});
			} else {
				CallMassacreResurectionCmd(freeResurrection);
			}
		}

		/// <summary>
		/// A null troop set is ignored. The busy flag is checked again because the purchase
		/// callback can fire later.
		/// </summary>
		private void CallMassacreResurectionCmd(Troops troops) {
			if (_commandInProgress || troops == null) {
				return;
			}

			var cmd = new BuyTowerMassacreTournamentResurrectionCmd(troops);

			cmd.IfStarting(c => _commandInProgress = true)
			   .IfFinished(c => _commandInProgress = false)
			   .IfOk(c => {
				   using (var user = AppModel.ReadUserOrUseCurrent()) {
					   // After a success the user is read again. The form closes if the tournament
					   // has ended and no losses remain; otherwise the tab is marked dirty to
					   // rebuild.
					   if (user.GlobalEvents.GetFirstTournament(TournamentStatsType.TowerMassacre, true) == null && user.Troops.IsMassacreLoosesEmpty) {
						   AppViewModel.Forms.Close();
					   } else {
						   MarkAsDirtyAndResubscribe();
					   }
				   }
			   });

			cmd.Execute();
		}

	}

}
