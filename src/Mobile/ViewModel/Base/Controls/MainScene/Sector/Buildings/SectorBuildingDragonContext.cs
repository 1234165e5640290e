/*
 * Extends the upgradeable building context with dragon state: whether the dragon is active, when
 * its clicker shows, and a click that opens the dragon form on the most relevant tab. It
 * subscribes to dragon changes, plus normalization ticks while the dragon is inactive or a hits or
 * battles refresh timer is pending. Each tick runs the dragon refresh check and re-reads the
 * details. _isHitsOrDragonRefreshSent keeps DragonRefreshMonsterCmd from being sent again until
 * the previous one finishes.
 */
namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Sector.Buildings
{
	using System;
	using System.Linq;
	using Core.Model;
	using Core.Model.Gameplay;
	using Core.Model.Gameplay.Common.SceneObjects;
	using Core.Model.Gameplay.Dragon.Commands;
	using Core.ViewModel;
	using Core.ViewModel.Common.Contextes;
	using Core.ViewModel.Common.Contextes.Core;
	using Forms.Dragon;
	using Helpers;
	using UnityEngine;
	using Object = System.Object;

	public class SectorBuildingDragonContext : SectorBuildingUpgradeableContext
	{
		/// <summary>
		/// This is passed by ref to the dragon refresh check, so its value carries over between
		/// normalization ticks.
		/// </summary>
		private DateTime _currentDate;
		private bool _isHitsOrDragonRefreshSent;

		public readonly BoolProperty IsDragonActive = new BoolProperty();
		public readonly BoolProperty ClickerVisibility = new BoolProperty();

		public SectorBuildingDragonContext()
		{
		}

		protected override void SubscribeBuilding(UserReadGuard user, SceneObject so)
		{
			base.SubscribeBuilding(user, so);

			this.Subscriber.Enable(user.Dragon.OnChanged);
			this.UpdateSubscribe(user);
		}

		private void UpdateSubscribe(UserReadGuard user)
		{
			if (!user.Dragon.IsActive())
			{
				this.Subscriber.EnableOnNormalized(user);
				return;
			}

			// Ticks are needed only while waiting on a timer: no hits left with a hits refresh
			// pending, or the daily fight limit reached with a battles refresh pending.
			var leftHitsTime = user.Dragon.HitsCount == 0 && user.Dragon.GetLeftHitsRefreshSeconds() > 0;
			var leftBattlesTime = user.Dragon.TodayFightsCount >= AppModel.Settings.Features.Dragon.MaxFightsPerDay && user.Dragon.GetLeftBattlesRefreshSeconds() > 0;

			if (leftHitsTime || leftBattlesTime)
			{
				this.Subscriber.EnableOnNormalized(user);
			}
		}

		protected override void UpdateDetails(UserReadGuard user, SceneObject so)
		{
			base.UpdateDetails(user, so);
			
			this.UpdateDragonDetails(user, so);
		}

		protected void UpdateDragonDetails(UserReadGuard user, SceneObject so)
		{
			var canResearchAbility = user.Dragon.CanResearchAbilityNow();
			var hasAbilites = user.Dragon.SelectedAbilities.Any();
			
			this.IsDragonActive.Set(user.Dragon.IsActive());
			// The clicker hides while the building is in progress. Otherwise it shows if there is
			// a battle, an ability can be researched, no abilities are selected, or the dragon is
			// inactive.
			this.ClickerVisibility.Set(!so.InProgress && (user.Dragon.HasBattle() || canResearchAbility || ! hasAbilites || !user.Dragon.IsActive()));

			this.UpdateSubscribe(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			base.RefreshOnNormalized(user);

			DragonHelpers.CheckAndExecuteDragonRefreshing(user, ref this._currentDate, ExecuteHitsRefreshing);

			if (this._building.IsNull == false)
			{
				this.UpdateDragonDetails(user, this._building.Get(user));
			}
		}
		
		public void OnClickClicker()
		{
			bool hasBattle;
			bool canResearchAbility;

			using (var user = AppModel.ReadUserOrUseCurrent())
			{
				hasBattle = user.Dragon.HasBattle();
				canResearchAbility = user.Dragon.CanResearchAbilityNow();
			}

			// Tab priority is battle first, then the abilities tree, then info.
			var tab = hasBattle
				? DragonInfoContext.Tab.Battle
				: canResearchAbility
					? DragonInfoContext.Tab.AbilitiesTree
					: DragonInfoContext.Tab.Info;

			AppViewModel.Forms.Open(FormType.DragonInfoForm, new DragonInfoContext.State(tab));
		}

		public void ExecuteHitsRefreshing()
		{
			if (this._isHitsOrDragonRefreshSent)
			{
				return;
			}
			
			new DragonRefreshMonsterCmd()
					.IfFinished(() =>
					{
						// The flag is cleared and the subscriptions are rebuilt once the command
						// finishes, which lets the next refresh be sent.
						this._isHitsOrDragonRefreshSent = false;
						this.MarkAsDirtyAndResubscribe();
					})
					.Execute();

			this._isHitsOrDragonRefreshSent = true;
		}
	}
}
