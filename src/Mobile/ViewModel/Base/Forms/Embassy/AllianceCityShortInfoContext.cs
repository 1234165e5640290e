/*
 * Backs a short card for one alliance city on the embassy screen, driven by the refresh cycle of
 * its base context. Set stores the city and alliance ids and marks the context dirty. Refresh then
 * rebuilds the bound properties from the user's alliance data and the cached location note for the
 * city, and it runs again whenever the alliance or its city changes. The click handlers use the
 * stored ids to open troop sending, flags, alliance help, city info or the map. Attack and spy
 * requests first pass through TournamentHelper validation.
 */
namespace Assets.Mobile.ViewModel.Base.Forms.Embassy
{
	using Assets.Core.Model;
	using Assets.Core.Model.Common.Localization;
	using Assets.Core.Model.Gameplay;
	using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
	using Assets.Core.Model.Gameplay.Map;
	using Assets.Core.Model.Gameplay.Misc;
	using Assets.Core.Model.Gameplay.Quests.Data;
	using Assets.Core.Model.Gameplay.Static;
	using Assets.Core.Model.Gameplay.Troops;
	using Assets.Core.Model.Gameplay.Units;
	using Assets.Core.ViewModel;
	using Assets.Core.ViewModel.Common.Contextes;
	using Assets.Core.ViewModel.Common.Contextes.Core;
	using Assets.Core.ViewModel.Common.Contextes.States;
	using Assets.Core.ViewModel.Common.Misc;
	using Assets.Core.ViewModel.Common.Navigation;
	using Assets.Mobile.ViewModel.Base.Controls.MainScene.Map;
	using Assets.Mobile.ViewModel.Base.Forms.AnotherClanFlags;
	using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
	using Assets.Mobile.ViewModel.Base.Helpers;
	using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
	using Assets.Mobile.ViewModel.Base.Managers;
	using System;
	using System.Linq;

	public class AllianceCityShortInfoContext : RefreshableContext
	{
		/// <summary>
		/// Null means no city is known; Send, IsBurnLevel and the attack and spy handlers do
		/// nothing in that case.
		/// </summary>
		private long? _allianceCityId;
		private long _allianceId;
		public readonly BoolProperty ShowAllianceCity = new BoolProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly StringProperty Name = new StringProperty();
		public readonly MapPosProperty MapPos = new MapPosProperty();
		public readonly StringProperty Distance = new StringProperty();
		public readonly BoolProperty IsOwnCity = new BoolProperty();
		public readonly BoolProperty ShowMenu = new BoolProperty();
		public readonly BoolProperty ShowMenuButton = new BoolProperty();
		public readonly BoolProperty ShowAllianceCityButton = new BoolProperty();
		public readonly BoolProperty IsAllianceOld = new BoolProperty();
		public readonly BoolProperty ShowFlagButton = new BoolProperty();
		public readonly BoolProperty IsAllianceHelpEnabled = new BoolProperty();
		public readonly IntProperty AvatarIndex = new IntProperty();


		public AllianceCityShortInfoContext()
		{
		}

		/// <summary>
		/// Only stores the ids; MarkAsDirty defers the real work to the next Refresh.
		/// </summary>
		public void Set(long? allianceCityId, long allianceId)
		{
			this._allianceId = allianceId;
			this._allianceCityId = allianceCityId;
			this.MarkAsDirty();
		}

		protected override void Subscribe(UserReadGuard user)
		{
			this.Subscriber.Enable(user.Alliance.City.OnChanged);
			this.Subscriber.Enable(user.Alliance.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Collapsed on every refresh, so any alliance change closes a menu the user had
			// opened.
			this.ShowMenu.Set(false);
			bool isCity = false;
			Core.Model.Gameplay.Locations.Notes.LocationNote note = null;
			if (_allianceCityId.HasValue)
			{
				// The note may be missing from the cache, and then isCity stays false and the card
				// is reported as having no city.
				note = AppModel.LocationNotes[_allianceCityId.Value];
				isCity = note != null && note.IsCity;

			}
			this.IsOwnCity.Set(user.Alliance.HasAlliance && user.Alliance.Id == this._allianceId);
			// IsAllianceOld is only written for the user's own alliance, so for other alliances it
			// keeps whatever an earlier refresh set.
			if(this.IsOwnCity.Read()){
				 // Example: with MinimalAllianceAgeDays 7 and an alliance created 10 days ago, 10
				 // >= 7 gives true; a null CreationTime gives false.
				 if(user.Alliance.CreationTime != null && (user.Normalization.Time - user.Alliance.CreationTime.Value).TotalDays >= StaticData.Current.AllianceCityData.MinimalAllianceAgeDays){
					this.IsAllianceOld.Set(true);
				 }
				 else{
					this.IsAllianceOld.Set(false);
				 }
			}
			// The button to found a city shows only when the feature is on, the note is not a
			// city, the alliance is the user's own and the user leads it.
			this.ShowAllianceCityButton.Set(AppModel.Settings.Features.AllianceCitiesEnabled 
				                            && !isCity && this.IsOwnCity.Read() 
				                            && user.Alliance.IsAllianceLead);
			// Флаги
			QuestState tournamentState = user.GlobalEvents.GetFirstTournament(TournamentStatsType.AllianceCityFlags, true);
			// The null test short-circuits, so tournamentState.PrototypeId on the next line is
			// only read when a tournament was found.
			bool tournament = tournamentState != null && tournamentState.StateId != QuestStateId.Completed;
			this.ShowFlagButton.Set(!this.IsOwnCity.Read() && tournament  && HasFlags(note, tournamentState.PrototypeId));
			this.ShowAllianceCity.Set(isCity);
			// Returning here leaves Name, Level, MapPos, Distance, ShowMenuButton,
			// IsAllianceHelpEnabled and AvatarIndex at their previous values.
			if (!isCity)
			{
				return;
			}
			this.ShowMenuButton.Set(!this.IsOwnCity.Read() && CanInteractWithCities(user, note));
			this.IsAllianceHelpEnabled.Set(user.Alliance.Help.IsEnabled);
			this.AvatarIndex.Set(AllianceCityHelper.GetCityStateIndex(note));
			this.Name.Set(note.Name);
			this.Level.Set(note.CityInfo.Level);
			this.MapPos.Set(note.MapPos);
			// Distance is empty while the user has no map position.
			this.Distance.Set((user.MapPos != null) ? AppViewModel.AppView.MapHelper.GetDistanceString(user.MapPos, note.MapPos) : string.Empty);
		}

		private static bool HasFlags(Core.Model.Gameplay.Locations.Notes.LocationNote note, int tournamentId)
		{
			// True only for a city note holding at least one flag whose TournamentId matches the
			// given id.
			return note != null && note.IsCity && note.CityInfo.TournamentFlags != null && note.CityInfo.TournamentFlags.Count(f => f.TournamentId == tournamentId) > 0;
		}

		/// <summary>
		/// True only when the user's alliance has its own city,
		/// IsAllianceCitiesUnderNoviceProtection returns false for the pair of city ids, and
		/// IsUserTrial returns false. A missing own city id is passed as 0.
		/// </summary>
		private static bool CanInteractWithCities(UserReadGuard user, INote<long> note)
		{
			if (user.Alliance.City.HasAllianceCity)
			{
				long[] ids = new long[]
				{
					note.Id,
					user.Alliance.City.Id ?? 0L
				};
				if (!AppModel.LocationNotes.IsAllianceCitiesUnderNoviceProtection(ids))
				{
					return !AllianceCityHelper.IsUserTrial();
				}
			}
			return false;
		}

		#region Click
		/// <summary>
		/// The read guard is disposed before the form opens. The filter targets the negated city
		/// id, so id 42 becomes TargetId -42.
		/// </summary>
		private void Send(TroopsOrderId orderId, TroopsKindId kindId)
		{
			if (!_allianceCityId.HasValue)
			{
				return;
			}

			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				if (!TroopsSendingHelper.IfUserOnMap(user))
				{
					return;
				}
			}

			AppViewModel.Forms.Open(FormType.TroopsSendingForm, new TroopsSendingContext.State
				{
					FilterSettings = new TroopsFilterHelper.FilterSettings
						{
							OwnerId = AppModel.UserId,
							TargetId = (this._allianceCityId != null) ? -this._allianceCityId : null,
							MapObjTypeId = MapObjectTypeId.UserOrLocation
						},
					Filter = new TroopsFilterHelper.Filter
						{
							CategoryFilter = TroopsFilterCategories.ThisUserAll,
							KindIdfilter = kindId
						},
					OrderId = orderId,
					SelectedSectorTroopsPayload = null,
					SelectedBunkerTroops = null
				});
		}

		/// <summary>
		/// Returns true when it has opened the confirmation popup, and then the action runs only on
		/// Yes. Returns false when no popup was shown, so the caller must act itself.
		/// </summary>
		private bool IsBurnLevel(Action action)
		{
			if (!this._allianceCityId.HasValue)
			{
				return false;
			}
			if (!AllianceCityHelper.IsBurnLevel(AppModel.LocationNotes[this._allianceCityId.Value]))
			{
				return false;
			}
			AppViewModel.Alerts.Open(PopupType.AlertPopup, new AlertPopupContextState
				{
					Buttons = (DialogResult.Yes | DialogResult.No),
					IsCancellable = true,
					Message = Localizer.Instance.Localize("popups-globalMapAllianceCityMenuContext-alerts-isNotBurnLevel"),
					OnDialogResult = delegate(DialogResult result)
						{
							if (result == DialogResult.Yes && action != null)
							{
								action();
							}
						}
				});
			return true;
		}

		/// <summary>
		/// Attacks at once, or leaves the attack to the popup's Yes answer when IsBurnLevel shows
		/// the alert.
		/// </summary>
		private void SendBurnLevel()
		{
			if (!this.IsBurnLevel(new Action(this.SendAttack)))
			{
				this.SendAttack();
			}
		}

		private void SendAttack()
		{
			this.Send(TroopsOrderId.Attack, TroopsKindId.All);
		}

		private void SendSpy()
		{
			this.Send(TroopsOrderId.Intelligence, TroopsKindId.Recon);
		}

		/// <summary>
		/// Local toggle only; the next Refresh resets it to false.
		/// </summary>
		public void OnMenuClick()
		{
			this.ShowMenu.Set(!this.ShowMenu.Read());
		}

		/// <summary>
		/// SendBurnLevel runs as the continuation, and only if ValidateAllianceCityActions calls
		/// it.
		/// </summary>
		public void OnAttackClick()
		{

			if (_allianceCityId != null)
			{
				TournamentHelper.ValidateAllianceCityActions(_allianceCityId.Value, _allianceId, SendBurnLevel, true);
			}
		}
		public void OnIntelligence()
		{
			if (_allianceCityId != null)
			{
				TournamentHelper.ValidateAllianceCityActions(_allianceCityId.Value, _allianceId,  SendSpy, isAttack: false);
			}
		}

		public void OnFlagClick()
		{
			AppViewModel.Forms.Open(FormType.AnotherClanFlagsForm, new AnotherClanFlagsContext.State() { AllianceId = this._allianceId });
		}

		public void OnAllianceHelp()
		{
			FormsHelper.OnCallAllianceHelp(_allianceCityId, Core.Model.Gameplay.Alliances.Help.Data.AllianceHelpRequestTypeId.AttackAllianceCity);
		}

		/// <summary>
		/// Only works on the user's own alliance city; trial members get a message box instead of
		/// the info form.
		/// </summary>
		public void OnClick()
		{
			if (!this.IsOwnCity.Read()) return;
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				if (user.Alliance.UserIsTrial)
				{
					AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("forms-embassy-goToAllianceCity-userIsTrial"),
						DialogResult.Ok, true, buttonColor: ButtonColor.Red);

					return;
				}
				AppViewModel.Forms.Open(FormType.AllianceCityInfoForm, null);
			}
		}

		/// <summary>
		/// On Yes, the map opens at the MapPos from the last Refresh and the current form is
		/// closed.
		/// </summary>
		public void OnImageClick()
		{
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize("controls-allianceCityAvatarPrefab-goToMapAlert"), DialogResult.Yes | DialogResult.No, true, delegate(DialogResult result)
			{
				if (result == DialogResult.Yes)
				{
					AppViewModel<MainSceneManager>.Impl.OpenMap(this.MapPos.GetPos(), 0);
					AppViewModel.Forms.Close();
				}
			}, null, buttonColor: ButtonColor.Red);
		}
		#endregion

	}
}
