/*
 * Drives one row of the building shop's worker list, in one of two modes. Given a black market
 * item, Set fills the name, the gold price and whether the user owns the item right away. Given
 * only an index, the row follows the worker at that position. Refresh then rebuilds its state from
 * user.Workers whenever the workers change, and the remaining time is recomputed on every
 * normalization. In both modes the buy button goes through ConstructionWorkerHelper, and
 * IsAdditionalWorker picks which kind of worker is bought.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;

using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Forms.BuildingShop
{
	public class BuildingShopWorkerItemContext : RefreshableContext, ISettableContext2<BuildingShopWorkerItemContext.Params>
	{
		/// <summary>
		/// Stored in VisibleState as its int value: Normal 0, Next 1, Disabled 2.
		/// </summary>
		public enum State
		{
			Normal,
			Next,
			Disabled
		}
		
		public class Params
		{
			public int Index;
			public BlackMarketItem Item;
		}
		
		/// <summary>
		/// Index into user.Workers.Workers; -1 marks item mode, which Refresh and GetTime treat as
		/// out of range.
		/// </summary>
		private int _workerIndex;
		
		public readonly StringProperty WorkerName = new StringProperty();
		public readonly IntProperty VisibleState = new IntProperty();
		public readonly BoolProperty IsWorkerBought = new BoolProperty();
		public readonly BoolProperty IsReadyForWork = new BoolProperty();
		public readonly BoolProperty IsInProgress = new BoolProperty();
		public readonly IntProperty WorkerPrice = new IntProperty();
		public readonly StringProperty NextWorkerLabel = new StringProperty();
		public readonly StringProperty ObjectName = new StringProperty();
		public readonly IntProperty BuildingTypeId = new IntProperty();
		public readonly IntProperty BuildingLevel = new IntProperty();
		public readonly BoolProperty IsAdditionalWorker = new BoolProperty();
		public readonly StringProperty Time = new StringProperty();
		public readonly BoolProperty CanUseItem = new BoolProperty();
		
		public readonly UpgradeObjectContext UpgradeObject = new UpgradeObjectContext();
		
		public virtual void Set(UserReadGuard user, Params data)
		{
			if (data.Item == null)
			{
				Set(data.Index);
				return;
			}
			
			// Setting -1 makes a later Refresh show the row as Normal with cleared properties,
			// because IsAdditionalWorker is true, and makes GetTime return an empty string.
			_workerIndex = -1;
			WorkerName.Set(data.Item.Name);
			IsAdditionalWorker.Set(true);
			Resources price = data.Item.GetPrice(user);
			
			if (price != null)
				WorkerPrice.Set((int)price.GoldMoney);

			CanUseItem.Set(user.BlackMarket.HasItems(data.Item));
		}
		
		private void Set(int workerIndex)
		{
			// Repeating the same index does nothing; a new index clears the extra-worker flag and
			// MarkAsDirty schedules Refresh to fill the row.
			if(_workerIndex == workerIndex)
				return;

			_workerIndex = workerIndex;
			IsAdditionalWorker.Set(false);
			MarkAsDirty();
		}
		
		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Workers.OnChanged);
			Subscriber.EnableOnNormalized(user);
		}
		
		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			Time.Set(GetTime(user));
		}
		
		protected override void Refresh(UserReadGuard user)
		{
			// Out-of-range indexes, including -1 from item mode, end here: a regular row is shown
			// Disabled, and an extra-worker row is shown Normal and emptied.
			if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length)
			{
				if(!IsAdditionalWorker)
					VisibleState.Set((int)State.Disabled);
				else
				{
					VisibleState.Set((int)State.Normal);
					ResetProperties();
				}
				
				return;
			}
			
			WorkerInfo worker = user.Workers.Workers[_workerIndex];
			var workerObject = worker.SceneObject;
			// Whether a worker is extra is decided by whether it has an expiry time, replacing the
			// value set earlier.
			IsAdditionalWorker.Set(worker.Until != null);

			// Example with states [Ready, Ready, Disabled, Disabled, Disabled]: index 2 has Ready
			// before it and stays Normal, index 3 follows one disabled and one active worker and
			// becomes Next, and index 4 follows two disabled workers and becomes Disabled. Indexes
			// 0 and 1 lack two predecessors and are always Normal.
			if(worker.State == WorkerInfo.WorkerState.Disabled && _workerIndex > 1)
			{
				WorkerInfo prevWorker1 = user.Workers.Workers[_workerIndex - 1];
				WorkerInfo prevWorker2 = user.Workers.Workers[_workerIndex - 2];
				
				if(prevWorker1.State == WorkerInfo.WorkerState.Disabled && prevWorker2.State != WorkerInfo.WorkerState.Disabled)
					VisibleState.Set((int)State.Next);
				else if(prevWorker1.State == WorkerInfo.WorkerState.Disabled && prevWorker2.State == WorkerInfo.WorkerState.Disabled)
					VisibleState.Set((int)State.Disabled);
				else
					VisibleState.Set((int)State.Normal);
			}
			else
				VisibleState.Set((int)State.Normal);

			// Regular workers are numbered from 1, so index 0 shows as worker 1.
			WorkerName.Set(!IsAdditionalWorker ? Localizer.Instance.Localize("forms-buildingShop-workers_workerName", _workerIndex + 1) : Localizer.Instance.Localize("forms-buildingShop-workers_extraWorkerName"));
			NextWorkerLabel.SetLocalizedValue("forms-buildingShop-workers_nextWorker", _workerIndex);

			// A busy worker with no scene object matches none of the branches, so the bought,
			// progress and price properties keep their previous values.
			if(worker.State == WorkerInfo.WorkerState.Busy && workerObject != null)
			{
				IsWorkerBought.Set(true);
				IsReadyForWork.Set(false);
				IsInProgress.Set(true);
				WorkerPrice.Set(0);

				// The level shown is the current construction level plus one, so a level 2
				// building is shown as being built to level 3.
				ObjectName.SetLocalizedValue("forms-buildingShop-workers_objectName", workerObject.Type.Name, workerObject.ConstructionInfo.Level + 1);
				BuildingTypeId.Set(workerObject.Type.Id);
				BuildingLevel.Set(BuildingFormatHelper.GetBuildingPreviewLevel(workerObject));
				UpgradeObject.SetSceneObjectForUpgrade(new UserRef<SceneObject>(user, workerObject));
			}
			else if(worker.State == WorkerInfo.WorkerState.Ready)
			{
				IsWorkerBought.Set(true);
				IsReadyForWork.Set(true);
				IsInProgress.Set(false);
				WorkerPrice.Set(0);

				ObjectName.Set(string.Empty);
				BuildingTypeId.Set(-1);
				BuildingLevel.Set(0);
			}
			else if(worker.State == WorkerInfo.WorkerState.Disabled)
			{
				ResetProperties();
				// A disabled worker shows its purchase price in gold, or 0 if it has none.
				WorkerPrice.Set(worker.Price != null ? (int)worker.Price.GoldMoney : 0);
			}
		}

		private void ResetProperties()
		{
			IsWorkerBought.Set(false);
			IsReadyForWork.Set(false);
			IsInProgress.Set(false);
			ObjectName.Set(string.Empty);
			BuildingTypeId.Set(-1);
			BuildingLevel.Set(0);
			// An empty ref clears the upgrade control.
			UpgradeObject.SetSceneObjectForUpgrade(new UserRef<SceneObject>());
		}

		private string GetTime(UserReadGuard user)
		{
			if(_workerIndex < 0 || _workerIndex >= user.Workers.Workers.Length)
				return string.Empty;

			WorkerInfo worker = user.Workers.Workers[_workerIndex];

			if (worker?.Until == null)
				return string.Empty;

			// Remaining time is Until minus the normalized time, so an Until of 10:05 read at
			// 10:00 gives five minutes; a negative result shows nothing.
			TimeSpan left = worker.Until.Value - user.Normalization.Time;

			if(left.TotalSeconds < 0)
				return string.Empty;

			return FormatHelper.GetDateTimeString(left, DateFormatModes.ThreeValues, false, false, false);
		}
		
		public void OnBuyClick()
		{
			ProcessWorker();
		}

		protected virtual void ProcessWorker()
		{
			// IsAdditionalWorker selects between buying an extra worker and using a regular one.
			using (var user = AppModel.ReadUserOrUseCurrent())
				ConstructionWorkerHelper.BuyAndUseWorker(user, new ConstructionWorkerHelper.State(ConstructionWorkerHelper.WorkerTypes.BuildWorker, IsAdditionalWorker));
		}
		
	}
}
