/*
 * Fills one bindable row of the command centre's mine list and turns taps on that row into forms,
 * map jumps or a collect command. The row is filled from one of two sources: a live Location,
 * whose UserRef is kept, or a cached LocationNote, which resets that reference. Because of this,
 * LocationRef.IsNull later tells every action which source is behind the row. LocationId is kept
 * in both cases and is the id that troop forms use (negated as TargetId). Progress text is handed
 * off to the injected LocationProgressBaseContext, which gets the same reference or note.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Mines;
using Assets.Core.Model.Gameplay.Locations.Notes;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.Model.Gameplay.Units;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.TroopsInfo;
using Assets.Mobile.ViewModel.Base.Forms.TroopsSending;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;
using Assets.Mobile.ViewModel.Base.Managers;

namespace Assets.Mobile.ViewModel.Base.Forms.CommandCenter.Locations
{
	/// <summary>
	/// Implements three settable interfaces so one row type can be filled from a live location,
	/// from a location note, or by copying another row.
	/// </summary>
	public class LocationItemContext : SimpleContext, ISettableContext2<Location>, ISettableContext2<LocationNote>,
		 ISettableContext2<LocationItemContext>
	{
		#region properties
		public readonly LocationProgressBaseContext LocationProgress;

		/// <summary>
		/// Holds a value only when the row was filled from a live Location; note-backed rows reset
		/// it, so collect and go-to use it to pick their path.
		/// </summary>
		public UserRef<Location> LocationRef;
		/// <summary>
		/// Set by both Set overloads, so it stays valid for note-backed rows that have no
		/// LocationRef.
		/// </summary>
		public long LocationId;
		/// <summary>
		/// Stays null until SetUnitIdToOpen is called; it is read only when building the troops
		/// info filter.
		/// </summary>
		private long? _unitIdToOpen;

		/// <summary>
		/// The default row tracks progress with the concrete LocationProgressContext.
		/// </summary>
		public LocationItemContext()
			: this(new LocationProgressContext())
		{
		}

		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty MapPos = new StringProperty();
		public readonly StringProperty Distance = new StringProperty();
		public readonly IntProperty Level = new IntProperty();
		public readonly StringProperty LevelMineTypeIndex = new StringProperty();
		public readonly StringProperty AllianceName = new StringProperty();
		public readonly StringProperty GeneralResources = new StringProperty();
		public readonly StringProperty ProductionSpeed = new StringProperty();
		public readonly IntProperty Picture = new IntProperty();
		public readonly ResourcesContext Resources = new ResourcesContext();
		public readonly BoolProperty IsUserOwner = new BoolProperty();
		public readonly BoolProperty IsOtherUserOwner = new BoolProperty();
		public readonly AvatarContext AvatarContext = new AvatarContext();
		public readonly StringProperty Status = new StringProperty();
		public readonly StringProperty GarrisonCapacity = new StringProperty();
		public readonly StringProperty GarrisonDefence = new StringProperty();
		public readonly BoolProperty IsFriend = new BoolProperty();
		public readonly BoolProperty WizardTarget = new BoolProperty();
		public readonly IntProperty ResourceType = new IntProperty();
		#endregion

		#region ctor
		public LocationItemContext(LocationProgressBaseContext progressContext)
		{
			LocationProgress = progressContext;
		}
		#endregion

		#region methods
		/// <summary>
		/// Copies by re-reading the other row's source rather than its displayed values. A live
		/// reference is resolved again under this user; otherwise the note is looked up by id, and
		/// if that lookup finds nothing the row keeps its old values.
		/// </summary>
		public void Set(UserReadGuard user, LocationItemContext value)
		{
			if (!value.LocationRef.IsNull)
			{
				Set(user, value.LocationRef.Get(user));
			}
			else
			{
				Set(user, AppModel.LocationNotes.GetMineById(value.LocationId));
			}
		}

		public virtual void Set(UserReadGuard user, Location location)
		{
			// A null location or one that is not a mine leaves every property as it was.
			if (location == null || !location.IsMine)
			{
				return;
			}

			LocationRef = new UserRef<Location>(user, location);
			LocationId = location.Id;

			Name.Set(location.GameData.Name);
			MapPos.Set(LocationsHelper.GetMapPosString(location.GameData.MapPos));
			SetInfo(user, location);
			// The distance is rounded up, so 12.2 is shown as 13.
			Distance.SetLocalizedValue("forms-radar-rangeValue", Math.Ceiling(user.MapPos.GetDistance(location.GameData.MapPos)));
			LocationProgress.Set(LocationRef);
			// A location counts as friendly only when it is occupied and the occupant is one of
			// the user's alliance members.
			IsFriend.Set(location.GameData.OccupantUserId.HasValue && user.Alliance.HasAlliance && user.Alliance.Membership.Members.Any(friend => friend.UserId == location.GameData.OccupantUserId));
			IsUserOwner.Set(location.GameData.OccupantUserId == AppModel.UserId && location.GameData.OccupantUserId != null);
			// This reads IsUserOwner, so the line above must run first.
			IsOtherUserOwner.Set(!IsUserOwner && location.GameData.OccupantUserId != null);
			SetResource(location.GameData.MineData.TypeId, location.GameData.MineData.ResourceTotal, user.Locations.GetMineRemainingResources(location));
			// Garrison figures exist only for live locations; the note path blanks the capacity
			// instead.
			SetGarrisonInfo(user, location.Id);
		}

		public virtual void Set(UserReadGuard user, LocationNote locationNote)
		{
			if (locationNote == null || locationNote.MineInfo == null)
			{
				return;
			}

			// Clearing the reference marks the row as note-backed, which disables collecting and
			// makes go-to look up the note by LocationId.
			LocationRef.Reset();
			LocationId = locationNote.Id;

			Name.Set(locationNote.Name);
			MapPos.Set(LocationsHelper.GetMapPosString(locationNote.MapPos));
			SetInfo(locationNote);
			var dist = user.MapPos.GetDistance(locationNote.MapPos);
			Distance.SetLocalizedValue("forms-radar-rangeValue", Math.Ceiling(dist));
			LocationProgress.Set(locationNote);
			// A note never marks the row as owned by the user; IsOtherUserOwner and IsFriend both
			// exclude the current user.
			IsUserOwner.Set(false);
			IsOtherUserOwner.Set(locationNote.OccupantUserId != null && locationNote.OccupantUserId != AppModel.UserId);
			IsFriend.Set(locationNote.OccupantUserId != AppModel.UserId && locationNote.OccupantUserId != null && user.Alliance.HasAlliance && user.Alliance.Membership.Members.Any(friend => friend.UserId == locationNote.OccupantUserId));

			if (locationNote.OccupantUserId != null)
			{
				var occupantId = locationNote.OccupantUserId.Value;
				var userInfo = AppModel.UserNotes[occupantId];
				// If the occupant has no user note, the avatar, status and alliance name keep
				// whatever values they had before.
				if (userInfo != null)
				{
					AvatarContext.Set(userInfo);
					Status.Set(userInfo.SectorName);
					var alliId = userInfo.AllianceId;
					// The alliance name changes only when that alliance's note is cached;
					// otherwise the previous short name stays.
					if (alliId != null && AppModel.AllianceNotes.Contains(alliId.Value))
					{
						AllianceName.Set(AppModel.AllianceNotes[alliId.Value].ShortName);
					}
				}
			}
			else
			{
				Status.SetLocalizedValue("forms-radar-isNotOccupied");
			}

			// The remaining amount is floored on this path, while the live path passes the value
			// through unrounded.
			SetResource(locationNote.MineInfo.TypeId, locationNote.MineInfo.ResourceTotal, Math.Floor(AppModel.LocationNotes.GetMineRemainingResources(locationNote)));
			GarrisonCapacity.Set(string.Empty);
		}

		#region info
		protected virtual void SetInfo(LocationNote locationNote)
		{
			if (locationNote == null)
			{
				return;
			}

			SetInfo(locationNote.MineInfo.TypeId, AppModel.LocationNotes.GetMineResourcePerHour(locationNote));
		}

		protected virtual void SetInfo(UserReadGuard user, Location location)
		{
			if (location == null)
			{
				return;
			}

			SetInfo(location.GameData.MineData.TypeId, user.Locations.GetMineResourcePerHour(location));
		}

		protected void SetInfo(int typeId, double resPerHour)
		{
			var mineType = StaticData.Current.MineData.GetMineType(typeId);
			// An unknown mine type leaves Level and LevelMineTypeIndex unchanged, but the
			// production speed is still written.
			if (mineType != null)
			{
				Level.Set(mineType.Level);
				LevelMineTypeIndex.Set(LocationsHelper.GetMineLevelTypeIndex((int)mineType.Kind, mineType.Level));
			}
			// The rate is rounded up before the unit text is added, so 41.3 per hour shows as 42.
			ProductionSpeed.SetFormat("{0} {1}", Math.Ceiling(resPerHour), Localizer.Instance.Localize("forms-commandCenter-locationsMeasureUnitsPerHour"));
		}

		protected virtual void SetResource(int typeId, double mineInfo, double count)
		{
			var mineType = StaticData.Current.MineData.GetMineType(typeId);
			// Mine types with no resource type leave the picture, resource type and resource
			// amounts untouched.
			if (!mineType.ResourceType.HasValue)
			{
				return;
			}

            int mineTypeValue = (int)mineType.Kind;

            // Biochips mines shift the picture index by level: at level 3 the kind value is raised
            // by 2, and at level 1 it is unchanged.
            if (mineType.Kind == MineKindId.Biochips)
            {
                mineTypeValue += mineType.Level-1;
            }
            
			Picture.Set(mineTypeValue);
			ResourceType.Set((int)mineType.ResourceType.Value);
			// Shows the remaining count followed by the mine's total as a suffix, for example " /
			// 5000".
			Resources.Set(Core.Model.Gameplay.Common.Resources.FromType(mineType.ResourceType.Value, count), string.Format(" / {0}", mineInfo));
		}

        protected void SetGarrisonInfo(UserReadGuard user, long id)
        {
            var troops = user.Units.FindInLocationUnit(id).TroopsPayload.Troops;

            var capacity = troops.Capacity();
            // A capacity of zero or less is shown as empty text rather than 0.
            GarrisonCapacity.Set(capacity <= 0 ? string.Empty :capacity.ToString());

            var defenceValue = user.Troops.GetAverageDefenderPower(troops);
            GarrisonDefence.Set(defenceValue);
        }
		#endregion

		protected void SetGeneralResources(double total)
		{
			// The total is floored, so 1234.7 becomes "/1234".
			GeneralResources.SetFormat("/{0}", Math.Floor(total));
		}
        /// <summary>
        /// Returns the same row so the call can be chained after construction.
        /// </summary>
        public LocationItemContext SetUnitIdToOpen(long unitId)
        {
            _unitIdToOpen = unitId;
            return this;
        }

        /// <summary>
        /// Opens troops info filtered to the user's own troops reinforcing this location. The id is
        /// negated for TargetId, the same way as in GetFilterSettings.
        /// </summary>
        protected virtual TroopsInfoContext.State GetTroopsStateToOpen(long id)
        {
            return new TroopsInfoContext.State
            {
                FilterSettings = new TroopsFilterHelper.FilterSettings
                {
                    OwnerId = AppModel.UserId,
                    TargetId = -id,
                    UnitId = _unitIdToOpen,
                    MapObjTypeId = MapObjectTypeId.UserOrLocation
                },
                Filter = new TroopsFilterHelper.Filter
                {
                    CategoryFilter = TroopsFilterCategories.ThisUserInOtherSector,
                    KindIdfilter = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All
                },
                OrderId = TroopsOrderId.Reinforcement,
                TurnOnDropDownFilter = false
            };
        }

        public void MarkAsWizardTarget()
        {
            WizardTarget.Set(true);
        }
		#endregion

		#region actions for commands
        /// <summary>
        /// The attack button sends an Occupation order; subclasses may override this to send a
        /// different order.
        /// </summary>
        protected virtual void OnAttack()
        {
            DoAction(TroopsOrderId.Occupation);
        }

		#region Callbacks
        /// <summary>
        /// Does nothing while the app model is inactive.
        /// </summary>
        public void OnOpenCallback()
        {
            if (AppModel.IsActive)
            {
                AppViewModel.Forms.Open(FormType.TroopsInfo, GetTroopsStateToOpen(LocationId));
            }
        }

		public void OnAttackCallback()
		{
		    OnAttack();
		}

		public void OnDefenceCallback()
		{
            DoAction(TroopsOrderId.Reinforcement);
		}

		public void OnReconCallback()
		{
            DoAction(TroopsOrderId.Intelligence);
		}
		#endregion

        /// <summary>
        /// Opens the troop sending form for the given order, but only when the app is active and
        /// the mine attacker level check passes. The check is given both the reference and the id,
        /// so it can run for note-backed rows too.
        /// </summary>
        public void DoAction(TroopsOrderId orderId)
		{
			if (!AppModel.IsActive)
			{
				return;
			}
            if (!LocationsHelper.ValidateMineAttackerLevel(LocationRef, LocationId))
            {
                return;
            }
            var state = new TroopsSendingContext.State
			{
				FilterSettings = GetFilterSettings(),
				Filter = new TroopsFilterHelper.Filter
				{
					CategoryFilter = TroopsFilterCategories.ThisUserAll,
					KindIdfilter = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsKindId.All
				},
				OrderId = orderId,
				SelectedSectorTroopsPayload = null,
				SelectedBunkerTroops = null
			};
            AppViewModel.Forms.Open(FormType.TroopsSendingForm, UpdateParameters(state));
		}

		/// <summary>
		/// The default leaves the state unchanged; subclasses can override it to adjust the state
		/// before the form opens.
		/// </summary>
		protected virtual TroopsSendingContext.State UpdateParameters(TroopsSendingContext.State state)
		{
			return state;
		}
        protected TroopsFilterHelper.FilterSettings GetFilterSettings()
        {
            return new TroopsFilterHelper.FilterSettings
            {
                OwnerId = AppModel.UserId,
                TargetId = -LocationId,
                MapObjTypeId = MapObjectTypeId.UserOrLocation
            };
        }

		#region collect
		public void CollectMineResources()
		{
			// Collecting needs a live location, so rows filled from a note do nothing here.
			if (!AppModel.IsActive || LocationRef.IsNull)
			{
				return;
			}

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				new CollectMineResourcesCmd(LocationRef.Get(user)).IfOk(cmd =>
				{
					// The callback checks IsActive again and opens its own read guard, then
					// refills the row from fresh data rather than reusing the outer user.
					if (!AppModel.IsActive)
					{
						return;
					}

					using (var u = AppModel.ReadUser())
					{
						Set(u, LocationRef.Get(u));
					}
				}).Execute();
			}
		}
		#endregion
		#endregion

		#region goTo
        protected virtual string GetOnGoString()
        {
            return "controls-mineLocationAvatarPrefab-goToMapAlert";
        }
        
		public void OnGoTo()
		{
			// Asks for confirmation first; any result other than Yes cancels the jump.
			AppViewModel.Dialogs.OpenMessageBox(Localizer.Instance.Localize(GetOnGoString()),
				DialogResult.Yes | DialogResult.No, true,
				result =>
				{
					if (result != DialogResult.Yes)
					{
						return;
					}

					// Stays null if the row is note-backed and the note can no longer be found;
					// OpenMap then receives null.
					MapPos mapPos = null;
					if (!LocationRef.IsNull)
					{
						using (var user = AppModel.ReadUserOrUseCurrent())
						{
							mapPos = LocationRef.Get(user).GameData.MapPos;
						}
					}
					else
					{
						var locationNote = AppModel.LocationNotes.GetMineById(LocationId);
						if (locationNote != null)
						{
							mapPos = locationNote.MapPos;
						}
					}
					AppViewModel<MainSceneManager>.Impl.OpenMap(mapPos);
					// The current form closes only after the map has been asked to open.
					AppViewModel.Forms.Close();
				}, buttonColor: ButtonColor.Red);
		}
		#endregion
	}
}
