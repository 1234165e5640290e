/*
 * Backs the military emitter info tab: each Refresh reads the referenced location's tower data and
 * the static tower tables, and pushes levels, influence radii, resource sending counts, upgrade
 * time and progress into bindable properties. It also fills the fortifications list when that
 * feature setting is on. Subscribe listens for normalized-time updates only while an upgrade is in
 * progress, and RefreshProgress resubscribes whenever that state flips. OnBoostClick opens the
 * boost form if the user owns boost items; otherwise it runs a purchase check whose OK callback
 * sends a contribute-resources command for BoostCost. OnGoToMapClick asks for confirmation, then
 * opens the map at the tower and closes the form.
 */
using System;
using System.Linq;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Locations;
using Assets.Core.Model.Gameplay.Locations.Towers;
using Assets.Core.Model.Gameplay.Map;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Forms.Emitters;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Military.Forms.Emitters
{
	public class MilitaryEmitterInfoTabContext : EmitterInfoTabContext
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
		public readonly ContextList<FortificationsItemContext> Fortifications = new ContextList<FortificationsItemContext>();
		
		public readonly IntProperty			CurrentLevel = new IntProperty();
		public readonly IntProperty			MaxLevel = new IntProperty();
		public readonly IntProperty			CurrentRadius = new IntProperty();
		public readonly IntProperty			NextRadius = new IntProperty();
		public readonly IntProperty			ResourcesSendings = new IntProperty();
		public readonly IntProperty			MaxResourcesSendings = new IntProperty();
		public readonly BoolProperty		FullResources = new BoolProperty();
		public readonly StringProperty		UpgradeTime = new StringProperty();
		public readonly BoolProperty		ShowUpgradeBlock = new BoolProperty();
		public readonly BoolProperty		CanUpgrade = new BoolProperty();
		public readonly LongProperty		BoostCost = new LongProperty();
		public readonly BoolProperty		HasBoostItems = new BoolProperty();
		public readonly StringProperty		MapPos = new StringProperty();
		public readonly BoolProperty		InProgress = new BoolProperty();
		public readonly FloatProperty		StartValue = new FloatProperty();
		public readonly FloatProperty		LeftTime = new FloatProperty();
		public readonly StringProperty		UpgradeProgressTime = new StringProperty();
		/// <summary>
		/// Holds whether the last Subscribe enabled normalized updates. RefreshProgress compares it
		/// with the live in-progress state to decide when to resubscribe.
		/// </summary>
		private bool						_onNormilize;

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.BlackMarket.ItemsChanged);
			// The in-progress state is sampled here, so normalized refreshes only arrive for a
			// tower that was upgrading at subscription time.
			_onNormilize = IsInProgress(user);
			if (_onNormilize)
			{
				Subscriber.EnableOnNormalized(user);
			}
		}
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			RefreshProgress(user);
		}

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			if (LocationRef.IsNull)
			{
				ClearAllValues();
				return;
			}
			Location location = LocationRef.Get(user);
			LocationTowerData towerData = location.GameData.TowerData;
			StaticTowerData staticTowerData = StaticData.Current.TowerData;
			// Max level means there is no price entry for the next upgrade. For example, with 5
			// upgrade prices a tower at level 6 gives 6 - 1 == 5, so it is max level.
			bool maxLevel = (towerData.Level - 1 == staticTowerData.UpgradePrice.Length);
			int maxSendingsCount = AppModel.Settings.Features.Towers.UpdateSendingsCount;
			int currentSendingsCount;
			if (!maxLevel)
			{
				// Prices are indexed by level - 1, so a level 1 tower reads entry 0. This index is
				// valid only because maxLevel is false here.
				Assets.Core.Model.Gameplay.Common.Resources currentLevelPrice = staticTowerData.UpgradePrice[towerData.Level - 1];
				// The sending count is the ratio of money contributed so far to this level's money
				// price, scaled by the configured maximum and then cast to int.
				currentSendingsCount = (int)(towerData.Resources.Money / currentLevelPrice.Money * maxSendingsCount);
			}
			else
			{
				currentSendingsCount = maxSendingsCount;
			}
			int currentLevelInfluence = LocationsHelper.GetTowerInfluenceRadius(towerData.Level);
			int nextLevelInfluence = LocationsHelper.GetTowerInfluenceRadius(towerData.Level + 1);
			TimeSpan leftTime = GetLeftTime(user);
			CurrentRadius.Set(currentLevelInfluence);
			// At MaximumTowerLevel there is no next radius, so 0 is shown.
			NextRadius.Set(towerData.Level == staticTowerData.MaximumTowerLevel ? 0 : nextLevelInfluence);
			ResourcesSendings.Set(!IsMaxLevel ? currentSendingsCount : maxSendingsCount);
			MaxResourcesSendings.Set(maxSendingsCount);
			// Upgrade durations use the same level - 1 index as prices. At max level the text is
			// empty.
			UpgradeTime.Set(!maxLevel ? FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(staticTowerData.UpgradeSeconds[towerData.Level - 1]), DateFormatModes.Full, false, false, false, false) : string.Empty);
			// This progress text is overwritten by RefreshProgress at the end of Refresh.
			UpgradeProgressTime.Set(FormatHelper.GetDateTimeString(leftTime, DateFormatModes.ThreeValues, false, false, false, false));
			StartValue.Set(GetCurrentProgress(user));
			LeftTime.Set((float)leftTime.TotalSeconds);
			CurrentLevel.Set(towerData.Level);
			MaxLevel.Set(staticTowerData.MaximumTowerLevel);
			if (AppModel.Settings.Features.Towers.FortificationEnabled)
			{
				// Builds one item per static fortification entry, keyed by fortification type id.
				// Every item shares this tab's LocationRef.
				Fortifications.Set(staticTowerData.FortificationLevelInfos.Select((fortification) =>
				{
					var state = new FortificationsItemContext.State();
					state.LocationRef = LocationRef;
					state.FortificationTypeId = (TowerFortificationTypeId)fortification.Key;

					return state;
				}));
			}
			else
			{
				Fortifications.Clear();
			}
			// The upgrade block needs only alliance membership that is not trial. CanUpgrade
			// additionally needs full resources and rank permissions.
			ShowUpgradeBlock.Set(IfCanSendResources(user));
			FullResources.Set(IsFullResources(user));
			CanUpgrade.Set(IfCanUpgrade(user));
			HasBoostItems.Set(BlackMarketItemsProvider.GetTowerBoostItems(user, BlackMarketItemsProvider.State.OwnItemsOnly).Any());
			MapPos.Set(LocationsHelper.GetMapPosString(location.GameData.MapPos));
			// Runs last so the progress text, InProgress, BoostCost and the resubscribe check all
			// reflect the values just set.
			RefreshProgress(user);
		}

		/// <summary>
		/// Returns 0 when there is no location or no upgrade is running, so the progress bar starts
		/// empty.
		/// </summary>
		private float GetCurrentProgress(UserReadGuard user)
		{
			if (LocationRef.IsNull)
			{
				return 0f;
			}
			Location location = LocationRef.Get(user);
			if (!user.Locations.IsTowerInProgress(location))
			{
				return 0f;
			}
			return (float)user.Locations.GetTowerUpgradeProgress(location);
		}

		private TimeSpan GetLeftTime(UserReadGuard user)
		{
			if (LocationRef.IsNull)
			{
				return TimeSpan.Zero;
			}
			Location location = LocationRef.Get(user);
			if (!user.Locations.IsTowerInProgress(location))
			{
				return TimeSpan.Zero;
			}
			return user.Locations.GetTowerUpgradeLeftTime(location);
		}

		/// <summary>
		/// Returns false outside an alliance, without a rank, or as a trial member. Leader and
		/// Deputy always pass; any other rank needs the Antigen permission.
		/// </summary>
		private bool IfHasPermissions(UserReadGuard user)
		{
			if (!user.Alliance.UserInAlliance || !user.Alliance.UserRankId.HasValue)
			{
				return false;
			}
			if (user.Alliance.UserIsTrial)
			{
				return false;
			}
			if (user.Alliance.UserRankId.Value == Assets.Core.Model.Gameplay.Alliances.Data.AllianceMemberRankId.Leader || user.Alliance.UserRankId.Value == Assets.Core.Model.Gameplay.Alliances.Data.AllianceMemberRankId.Deputy)
			{
				return true;
			}
			return user.Alliance.Permissions.HasPermission(user.Alliance.UserRankId.Value, Assets.Core.Model.Gameplay.Alliances.Data.AlliancePermissionType.Antigen);
		}
		
		private bool IfCanUpgrade(UserReadGuard user)
		{
			return IsFullResources(user) && IfHasPermissions(user);
		}

		private bool IfCanSendResources(UserReadGuard user)
		{
			return user.Alliance.UserInAlliance && !user.Alliance.UserIsTrial;
		}

		protected bool IsInProgress(UserReadGuard user)
		{
			return !LocationRef.IsNull && user.Locations.IsTowerInProgress(LocationRef.Get(user));
		}
		
		/// <summary>
		/// Resets only the radius, sending and progress fields. Levels, fortifications, flags and
		/// BoostCost keep their last values.
		/// </summary>
		protected override void ClearAllValues()
		{
			CurrentRadius.Set(0);
			NextRadius.Set(0);
			ResourcesSendings.Set(0);
			MaxResourcesSendings.Set(0);
			UpgradeTime.Set(string.Empty);
			StartValue.Set(0f);
			LeftTime.Set(0f);
			UpgradeProgressTime.Set(string.Empty);
			InProgress.Set(false);
		}

		/// <summary>
		/// Progress text uses the Full format while upgrading and is empty otherwise.
		/// </summary>
		private void RefreshProgress(UserReadGuard user)
		{
			bool inProgress = IsInProgress(user);
			UpgradeProgressTime.Set(!inProgress
				? string.Empty
				: FormatHelper.GetDateTimeString(GetLeftTime(user), DateFormatModes.Full, false, false, false, false));
			InProgress.Set(IsInProgress(user));
			// If the location reference is gone, the form navigates back instead of computing a
			// boost cost.
			if (LocationRef.IsNull)
			{
				AppViewModel.Forms.OpenPrevious();
				return;
			}
			// The boost price is taken from the shop only while a next-level price entry exists,
			// otherwise 0. If Get returns null, the lifted comparison is false and the cost is 0.
			BoostCost.Set((LocationRef.Get(user)?.GameData.TowerData.Level - 1) < StaticData.Current.TowerData.UpgradePrice.Length
				? (long)user.Shop.GetTowerBoostUpgradePrice(LocationRef.Get(user)).GoldMoney
				: 0L);
			// XOR is true only when the upgrade state differs from the state subscribed with, so
			// normalized updates are turned on or off.
			if (inProgress ^ _onNormilize)
			{
				MarkAsDirtyAndResubscribe();
			}
		}

		private void ExecuteBoostCmd()
		{
			long locationId;
			// Only the id is read inside the guard, so the guard is released before the command
			// runs.
			using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
			{
				locationId = LocationRef.Get(user).Id;
			}
			// Contributes BoostCost as the first resource value with all others 0. When the
			// command finishes, the tab is marked dirty so it refreshes.
			Assets.Core.Model.Gameplay.Locations.Towers.Commands.ContributeResourcesCmd boostCmd = new Assets.Core.Model.Gameplay.Locations.Towers.Commands.ContributeResourcesCmd(locationId, new Assets.Core.Model.Gameplay.Common.Resources((double)BoostCost.Value, 0, 0, 0, 0, 0, 0), false);
			boostCmd.IfFinished(MarkAsDirty).Execute();
		}

		public void OnBoostClick()
		{
			if (HasBoostItems)
			{
				AppViewModel.Forms.Open(FormType.BoostForm, new BoostContext.State(LocationRef));
			}
			else
			{
				MiniBankHelper.Params parameters = new MiniBankHelper.Params();
				// The purchase check uses the same BoostCost that ExecuteBoostCmd later sends.
				parameters.Price = new Assets.Core.Model.Gameplay.Common.Resources(BoostCost.Value, 0, 0, 0, 0, 0, 0);
				parameters.OnOkCallback = ExecuteBoostCmd;
				MiniBankHelper.ValidatePurchase(parameters);
			}
		}

		public void OnGoToMapClick()
		{
			if (LocationRef.IsNull)
			{
				Log.Error("LocationRef is null");
				return;
			}
			string text = Assets.Core.Model.Common.Localization.Localizer.Instance.Localize("controls-emitterInfo-goToMapAlert");
			// The location is read again after the user confirms, so the map opens at its position
			// at that moment.
			AppViewModel.Dialogs.OpenMessageBox(text, DialogResult.Yes | DialogResult.No, true, delegate (DialogResult result)
			{
				if (result != DialogResult.Yes)
				{
					return;
				}
				MapPos newMapPos;
				using (UserReadGuard user = AppModel.ReadUserOrUseCurrent())
				{
					Location location = LocationRef.Get(user);
					newMapPos = location.GameData.MapPos;
				}
				AppViewModel<Assets.Mobile.ViewModel.Base.Managers.MainSceneManager>.Impl.OpenMap(newMapPos, 0);
				AppViewModel.Forms.Close();
			}, null, null, false, ButtonColor.Red);
		}
	}
}
