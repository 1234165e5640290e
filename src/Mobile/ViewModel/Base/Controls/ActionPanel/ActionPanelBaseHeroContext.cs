/*
 * Base for action-panel entries tied to a hero item. On each refresh it publishes whether an item
 * is in progress and whether the boost is free. Only when an item exists does it fill subclass
 * properties and refresh time, progress and boost data.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.Boost;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public abstract class ActionPanelBaseHeroContext<T> : ActionPanelBaseItemContext<T> where T : class, IUpdatable<T>
	{
		#region Props

		public readonly BoolProperty InProgress = new BoolProperty();
		public readonly IntProperty InventoryItem = new IntProperty();
		public readonly BoolProperty HasFreeBoost = new BoolProperty();

		#endregion

		protected override void Refresh(UserReadGuard user)
		{
			base.Refresh(user);
			// CurrentBoostType keeps its previous value when UpdateBoostInfo returned early, so
			// this can reflect an earlier refresh.
			HasFreeBoost.Set(CurrentBoostType == BoostTypes.FreeBoost);
			InProgress.Set(!ItemRef.IsNull);
			// With no item, SetProperty and the time and progress update are skipped, so those
			// properties keep their last values.
			if (!InProgress)
				return;

			SetProperty(user);
			RefreshOnNormalized(user);
		}

		protected override bool CanBoost()
		{
			// Boosting needs a resolved item; OnBoostButtonClick checks this first.
			return !ItemRef.IsNull;
		}

		protected abstract void SetProperty(UserReadGuard user);
		public abstract void OpenForm();
	}
}
