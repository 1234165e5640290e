/*
 * Drives the production tab of an external building form, which is either a screws factory or a
 * user prize factory. Set stores the building and picks the factory branch. Refresh then reloads
 * the level's prize limit and per-prize time, stops early if the building is broken, fills
 * progress values and publishes a status. While production is still running, normalized ticks are
 * enabled so RefreshOnNormalized keeps the countdown text current. Ticks are disabled again once
 * the limit is reached. A collect click first checks that collecting is allowed, then sends a
 * command whose success marks the context dirty for a full refresh.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Model;
using Assets.Core.Model.Common;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.ExternalSlots.Commands;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings;
using Assets.Core.Model.Gameplay.ExternalSlots.ExternalBuildings.BonusFactories;
using Assets.Core.Model.Gameplay.Shop.BlackMarket;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.States;
using Assets.Core.ViewModel.Common.Misc;
using DateFormatModes = Assets.Core.ViewModel.Common.Misc.DateFormatModes;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Military.Controls.ExternalBuildings;
using Assets.Mobile.ViewModel.Military.Helpers;
using System.Linq;

namespace Assets.Mobile.ViewModel.Military.Forms.ExternalBuildings
{
	public class MilitaryExternalBuildingProductionTabContext : RefreshableContext, ISettableContext<MilitaryExternalBuildingFormContext.Data>
	{
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Building supplied by Set; every other member reads it, and Refresh does nothing while it
		/// is null.
		/// </summary>
		private ExternalBuilding _building;

		/// <summary>
		/// One-based construction level, so LevelInfos is indexed with _level - 1.
		/// </summary>
		private int _level;

		private ExternalBuildingLevelInfo _levelInfo;

		/// <summary>
		/// Maximum prizes per cycle; a missing CountLimit becomes 0.
		/// </summary>
		private int _prizeLimit;

		/// <summary>
		/// Time to produce one prize, held in milliseconds.
		/// </summary>
		private double _singlePrizeProductionTime;
		
		private ScrewsBonusFactory _screwsFactory;

		private UserPrizeBonusFactory _userPrizeFactory;

		private BlackMarketItem _prize;

		/// <summary>
		/// Reset to 0 by Set and after a successful collect; compared with the produced item count
		/// to decide when to recompute prize progress.
		/// </summary>
		private int _previouslyProducedPrizesCount;

		public readonly IntProperty TypeId = new IntProperty();

		public readonly IntProperty Status = new IntProperty();

		public readonly StringProperty PrizeValue = new StringProperty();

		public readonly ContextList<MilitaryExternalBuildingPrizeItem> PrizeItems = new ContextList<MilitaryExternalBuildingPrizeItem>();

		public readonly ExternalBuildingBonusesContext BonusesContext = new ExternalBuildingBonusesContext();

		public readonly StringProperty ProductionLabel = new StringProperty();

		public readonly FloatProperty ProductionProgress = new FloatProperty();

		public readonly FloatProperty ProductionLeftTime = new FloatProperty();

		public readonly StringProperty ProductionProgressText = new StringProperty();

		public readonly IntProperty ProductionValue = new IntProperty();

		#region ISettableContext

		public void Set(MilitaryExternalBuildingFormContext.Data data)
		{
			_building = data.Building;

			if (_building == null)
			{
				Log.Error("External building is not set!");
				return;
			}

			TypeId.Set((int)_building.TypeId);

			// Only one branch runs, and screws takes precedence if both flags are set.
			if (_building.IsScrewsFactory)
			{
				_screwsFactory = _building.ScrewsFactory;

				ProductionLabel.SetLocalizedValue("controls-trophyItem-externalBuildingScrewsName");
			}
			else if (_building.IsUserPrizeFactory)
			{
				_userPrizeFactory = _building.UserPrizeFactory;

				_previouslyProducedPrizesCount = 0;
				
				_prize = ExternalBuildingsHelper.GetUserPrizeItem(_building);

				// On a missing prize or boost data, the label and prize value stay unset, and
				// SetUzerPrizeUpdatableInfo later skips all work because _prize is null.
				if (_prize == null || _prize.BoostData == null)
				{
					Log.Error("Wrong external prize!");
					return;
				}
				
				ProductionLabel.Set(_prize.Name);
				PrizeValue.Set(FormatHelper.GetDateTimeString(TimeSpan.FromSeconds(_prize.BoostData.TimeSeconds),
				                                              DateFormatModes.Full));
			}
		}

		#endregion

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.ExternalBuildings.OnChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			if (_building == null)
			{
				Log.Error("External building is null!");
				return;
			}

			// Must run before the progress methods, which read the limit, per-prize time and level
			// info it sets.
			SetCurrentLevelInfo();

			// A broken building shows zero progress and a broken label, and no production values
			// are computed.
			if (CheckIsBroken())
			{
				return;
			}

			if (_building.IsScrewsFactory)
			{
				SetScrewsProgress(user);
			}

			if (_building.IsUserPrizeFactory)
			{
				SetUzerPrizeProgress(user);
			}

			var buildingStatus = ExternalBuildingsHelper.UpdateStatus(_building);

			Status.Set(buildingStatus.Status);
		}

		/// <summary>
		/// Called on normalized ticks and only updates counts and countdown text. SetScrowsProgress
		/// is not used here; the bar values themselves are set in Refresh.
		/// </summary>
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			if (_building.IsScrewsFactory)
			{
				SetScrewsUpdatableInfo(user);
			}
			else if (_building.IsUserPrizeFactory)
			{
				SetUzerPrizeUpdatableInfo(user);
			}
		}

		private void SetCurrentLevelInfo()
		{
			_level = _building.ConstructionInfo.Level;

			// Level 1 reads index 0, level 3 reads index 2.
			_levelInfo = _building.Type.LevelInfos[_level - 1];

			_prizeLimit = _levelInfo.PrizeBonus.CountLimit ?? 0;
			// For example, 10 construction minutes becomes 600000 ms.
			_singlePrizeProductionTime = TimeSpan.FromMinutes(_levelInfo.PrizeBonus.ConstructionMinutes).TotalMilliseconds;

			// The final argument is passed through to the bonuses context unchanged.
			BonusesContext.Set(_building.Type, _level, true);
		}

		private bool CheckIsBroken()
		{
			if (!_building.IsBroken)
			{
				return false;
			}

			Status.Set((int)BuildingStatus.Broken);

			ProductionProgress.Set(0);
			ProductionLeftTime.Set(0);

			ProductionProgressText.Set(Localizer.Instance.Localize("forms-externalBuilding-tabs-production-buildingBroken-progressLabel"));

			return true;
		}

		/// <summary>
		/// When both factory flags are set, the prize factory's answer replaces the screws answer.
		/// A reached limit pins progress to full and stops normalized ticks.
		/// </summary>
		private bool CheckIsLimitReached()
		{
			var isReached = false;

			if (_building.IsScrewsFactory)
			{
				isReached = _screwsFactory.LimitReached(_prizeLimit);
			}
			
			if (_building.IsUserPrizeFactory)
			{
				isReached = _userPrizeFactory.LimitReached(_prizeLimit);
			}

			if (isReached)
			{
				ProductionProgress.Set(1);
				ProductionLeftTime.Set(0);

				Subscriber.DisableOnNormalized();

				return true;
			}

			return false;
		}

		/// <summary>
		/// Refuses to collect when nothing has been produced. For screws, it also refuses when the
		/// collected amount would overflow storage.
		/// </summary>
		private bool AllowCollectProduction()
		{
			if (_building.IsScrewsFactory)
			{
				if (_screwsFactory.IsBonusEmpty())
				{
					return false;
				}

				var maxScrewsByCommandCenterLevel = AppModel.Settings.Features.ExternalSlots.BuildingsSettings.MaxScrewsByCommandCenterLevel;

				using (var user = AppModel.ReadUser())
				{
					var commandCenter = user.Sector.GetBuildingByType(BuildingTypeId.BuildingIdCommandCenter, 0);
					var commandCenterLevel = commandCenter.ConstructionInfo.Level;

					// The cap table is indexed by command center level minus one.
					var maxScrews = maxScrewsByCommandCenterLevel[commandCenterLevel - 1];

					// Compares produced screws with the free space left in storage. For example, a
					// cap of 100 with 90 stored leaves 10, so 15 produced screws show the
					// storage-full alert and block collecting.
					if (_screwsFactory.ProducedScrews > maxScrews - user.ExternalBuildings.GetScrews())
					{
						AppViewModel.Alerts.Open(PopupType.AlertPopup,
						                         new AlertPopupContextState
						                         {
						                         	Buttons = DialogResult.Ok,
													Message = Localizer.Instance.Localize("popups-externalBuilding-screwsStorageIsFullAlert"),
													IsCancellable = true
						                         });
						return false;
					}
				}
			}
			
			if (_building.IsUserPrizeFactory)
			{
				if (_userPrizeFactory.IsBonusEmpty())
				{
					return false;
				}
			}

			return true;
		}

		private void SetScrewsProgress(UserReadGuard user)
		{
			var updateIsReached = SetScrewsUpdatableInfo(user);

			if (!updateIsReached)
			{
				if (!_building.BonusConstructionInfo.FinishTime.HasValue)
				{
					Log.Error("Building is active but has no bonus finish time.");
					return;
				}
				
				var producedScrews = _screwsFactory.ProducedScrews;

				// Milliseconds until the current screw finishes; this is 0 when the difference is
				// null.
				var constructionRemaining = (_building.BonusConstructionInfo.FinishTime - user.Normalization.Time)?.TotalMilliseconds ?? 0;

				// Counts finished screws as full periods plus the elapsed part of the current one.
				// With 600000 ms per screw, 2 produced, 240000 ms remaining and a limit of 5,
				// passed time is 1560000 ms out of a total of 3000000 ms, so progress is 0.52.
				var passedTime = _singlePrizeProductionTime * producedScrews + _singlePrizeProductionTime - constructionRemaining;

				var timeRemaining = _singlePrizeProductionTime * _prizeLimit;

				ProductionProgress.Set((float)(passedTime / timeRemaining));

				// Adds the current screw's remaining time to the full periods still to come. In
				// the same example this gives 240000 + 2 × 600000 = 1440000 ms, which is 1440 s.
				var leftProduceTimeMilliseconds = constructionRemaining + (_prizeLimit - producedScrews - 1) * _singlePrizeProductionTime;
				var leftProduceTime = TimeSpan.FromMilliseconds(leftProduceTimeMilliseconds).TotalSeconds;

				ProductionLeftTime.Set((float)leftProduceTime);

				Subscriber.EnableOnNormalized();
			}
		}

		private bool SetScrewsUpdatableInfo(UserReadGuard user)
		{
			var isReached = false;
			var producedScrews = _screwsFactory.ProducedScrews;

			ProductionValue.Set(producedScrews);
			ProductionLabel.SetLocalizedValue("forms-externalBuilding-tabs-production-screws", producedScrews, _prizeLimit);

			if (CheckIsLimitReached())
			{
				ProductionProgressText.Set(Localizer.Instance.Localize("forms-externalBuilding-tabs-production-complete"));

				isReached = true;
			}
			else
			{
				// Adds one second to the raw difference before formatting, so 59.4 s left is
				// formatted from 60.4 s.
				var leftTime = GetScrewsLeftTime(user).Add(TimeSpan.FromSeconds(1));
				var leftTimeString = FormatHelper.GetDateTimeString(leftTime, DateFormatModes.Short);

				ProductionProgressText.Set(leftTimeString);

				isReached = false;
			}

			return isReached;
		}

		private TimeSpan GetScrewsLeftTime(UserReadGuard user)
		{
			if (!_building.BonusConstructionInfo.FinishTime.HasValue)
			{
				Log.Error("Building is active but has no bonus finish time.");

				return TimeSpan.Zero;
			}
			
			// The current screw ends at FinishTime, and each later screw adds one period. A limit
			// of 5 with 2 produced and 10 minutes per screw gives FinishTime plus 20 minutes.
			var leftProduceTime = (_prizeLimit - 1 - _screwsFactory.ProducedScrews) * _levelInfo.PrizeBonus.ConstructionMinutes;
			var finishTime = _building.BonusConstructionInfo.FinishTime.Value.AddMinutes(leftProduceTime);

			return finishTime - user.Normalization.Time;
		}

		private void SetUzerPrizeProgress(UserReadGuard user)
		{
			var updateIsReached = SetUzerPrizeUpdatableInfo(user);

			if (!updateIsReached)
			{
				ResetUserPrizeProgress(user);
				
				Subscriber.EnableOnNormalized();
			}
		}

		/// <summary>
		/// Progress covers only the prize currently in construction. With 150000 ms left of a
		/// 600000 ms period, the bar shows 0.75 and the left time shows 150 s.
		/// </summary>
		private void ResetUserPrizeProgress(UserReadGuard user)
		{
			if (!_building.BonusConstructionInfo.FinishTime.HasValue)
			{
				Log.Error("Building is active but has no bonus finish time.");
				return;
			}

			var constructionRemaining = (_building.BonusConstructionInfo.FinishTime - user.Normalization.Time)?.TotalMilliseconds ?? 0;
			
			ProductionProgress.Set((float)(1 - constructionRemaining / _singlePrizeProductionTime));

			ProductionLeftTime.Set((float)TimeSpan.FromMilliseconds(constructionRemaining).TotalSeconds);
		}

		private bool SetUzerPrizeUpdatableInfo(UserReadGuard user)
		{
			if (_prize == null)
			{
				return true;
			}

			var isReached = false;

			var producedItems = new List<int>();

			var producedPrizes = _userPrizeFactory.ProducedPrizes;

			// Produced prizes without black-market items are skipped. Only the item keys are
			// shown, one list entry per key.
			foreach (var prize in producedPrizes.Where(prize => prize.BlackMarketItems != null))
			{
				producedItems.AddRange(prize.BlackMarketItems.Select(kvp => kvp.Key));
			}

			PrizeItems.Set(producedItems);
			// The label shows the prize name, the produced item count and the limit, for example
			// "Boost 2/5".
			ProductionLabel.SetFormat("{0} {1}/{2}", _prize.Name, PrizeItems.Count, _prizeLimit);

			if (CheckIsLimitReached())
			{
				ProductionProgressText.Set(Localizer.Instance.Localize("forms-externalBuilding-tabs-production-complete"));

				isReached = true;
			}
			else
			{
				// Recomputes the bar when more items exist than the stored count, so it restarts
				// for the next prize.
				if (_previouslyProducedPrizesCount < producedItems.Count)
				{
					ResetUserPrizeProgress(user);
				}

				var leftTime = GetUserPrizeLeftTime(user).Add(TimeSpan.FromSeconds(1));
				var leftTimeString = FormatHelper.GetDateTimeString(leftTime, DateFormatModes.Short);

				ProductionProgressText.Set(leftTimeString);

				isReached = false;
			}
			
			return isReached;
		}

		private TimeSpan GetUserPrizeLeftTime(UserReadGuard user)
		{
			if (!_building.BonusConstructionInfo.FinishTime.HasValue)
			{
				Log.Error("Building is active but has no bonus finish time.");

				return TimeSpan.Zero;
			}

			// Unlike the screws countdown, this covers only the current prize, not the rest of the
			// cycle.
			return _building.BonusConstructionInfo.FinishTime.Value - user.Normalization.Time;
		}

		protected void OnCollectClick()
		{
			// A refusal returns without sending anything, after the storage alert if one was
			// shown.
			if (!AllowCollectProduction())
			{
				return;
			}

			var cmd = new CollectPrizesCmd(_building.Id);
			cmd.IfOk(() =>
			{
				// Forces the next refresh to rebuild from the collected state, and the stored
				// count restarts at zero.
				MarkAsDirty();
				_previouslyProducedPrizesCount = 0;
			}).Execute();
		}
	}
}
