/*
 * Base view-model for one action-panel entry that shows an item under construction: time left,
 * progress, and boost type and cost. Subclasses supply the item reference, construction info,
 * boost price, boost form state and boost command. Refresh resolves ItemRef again and updates the
 * boost data. RefreshOnNormalized also updates time and progress. OnBoostButtonClick acts on the
 * published BoostType value.
 */
using System;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public abstract class ActionPanelBaseItemContext<T> : RefreshableContext where T : class, IUpdatable<T>
	{
		#region Props

		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty TimeLeft = new StringProperty();
		public readonly IntProperty BoostType = new IntProperty();
		public readonly IntProperty BoostCost = new IntProperty();
		public readonly StringProperty Level = new StringProperty();
		public readonly FloatProperty Progress = new FloatProperty();

		/// <summary>
		/// Null means no alliance-help request type; the value goes to BoostsHelper.GetBoostType.
		/// </summary>
		protected virtual AllianceHelpRequestTypeId? AllianceHelpRequestType
		{
			get { return null; }
		}

		protected BoostTypes CurrentBoostType;

		protected UserRef<T> ItemRef;

		/// <summary>
		/// True while a free-boost command runs, so repeated clicks cannot start a second one.
		/// </summary>
		protected bool _boostInited;

		#endregion

		#region Refreshable

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			UpdateConstructionInfo(user);
			UpdateBoostInfo(user);
		}

		protected override void Refresh(UserReadGuard user)
		{
			ItemRef = GetNewItemRef(user);
			UpdateBoostInfo(user);
		}

		#endregion

		#region Helpers

		protected void UpdateBoostInfo(UserReadGuard user)
		{
			var info = GetConstructionInfo(user);
			// With no info, or nothing in progress, the boost properties keep their previous
			// values.
			if (info == null || !info.IsInProgress)
				return;
			var boostPrice = GetBoostCost(user);
			// A missing price counts as free, the same as a price of zero gold. A free boost shows
			// a cost of 0.
			var isFree = boostPrice == null || boostPrice.GoldMoney == 0;
			CurrentBoostType = BoostsHelper.GetBoostType(user, isFree, AllianceHelpRequestType, IsAllianceHelpAvailable(user));
			BoostType.Set((int) CurrentBoostType);
			BoostCost.Set(!isFree ? (int) boostPrice.GoldMoney : 0);
		}

		protected void UpdateConstructionInfo(UserReadGuard user)
		{
			// When info is missing or still starting, time left is cleared to empty and progress
			// to 0.
			var timeLeft = string.Empty;
			var progress = 0f;
			var info = GetConstructionInfo(user);
			if (info != null && !info.IsStartingProgress)
			{
				if (info.Progress != null)
					progress = (float)info.Progress / 100f;
				var leftTime = info.LeftTime;
				// Time left is hidden when one second or less remains.
				if (leftTime != null && leftTime.Value.TotalSeconds > 1)
					timeLeft = leftTime.Value.GetDateTimeString(DateFormatModes.Short);
			}
			TimeLeft.Set(timeLeft);
			Progress.Set(progress);
		}

		protected virtual bool IsAllianceHelpAvailable(UserReadGuard user)
		{
			return false;
		}

		protected virtual void CreateHelpRequest(UserRef<T> itemRef)
		{
		}

		public abstract ConstructionObjInfo GetConstructionInfo(UserReadGuard user);
		protected abstract UserRef<T> GetNewItemRef(UserReadGuard user);
		protected abstract Resources GetBoostCost(UserReadGuard user);
		protected abstract BoostContext.State GetBoostContex();
		protected abstract BuyBoostCmd GetBoostCmd(UserRef<T> sceneObjectRef);
		protected abstract bool CanBoost();

		public void OnBoostButtonClick()
		{
			// Nothing happens without an item, or while a free boost is still running.
			if (!CanBoost() || _boostInited)
				return;

			var type = (BoostTypes)BoostType.Value;
			switch (type)
			{
				case BoostTypes.HelpRequest:
					CreateHelpRequest(ItemRef);
					break;
				case BoostTypes.BoostWithItems:
					AppViewModel.Forms.Open(FormType.BoostForm, GetBoostContex());
					break;
				case BoostTypes.FreeBoost:
					GetBoostCmd(ItemRef)
						.IfStarting(cmd => _boostInited = true)
						.IfFinished(cmd => _boostInited = false)
						.Execute();
					break;
				case BoostTypes.BoostWithCrystals:
					Resources boostCost;
					// The click happens outside a refresh, so the price is read under a read guard
					// of its own.
					using (var readGuard = AppModel.ReadUserOrUseCurrent())
					{
						boostCost = GetBoostCost(readGuard);
					}
					// The boost command is built now but runs only if MiniBankHelper calls
					// OnOkCallback.
					MiniBankHelper.ValidatePurchase(new MiniBankHelper.Params
					{
						Price = boostCost,
						OnOkCallback = GetBoostCmd(ItemRef).Execute
					});
					break;
			}
		}

		#endregion
	}
}
