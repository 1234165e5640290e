/*
 * Nords version of the construction-availability popup, adding temporary and purchasable workers
 * to the base popup. Refresh first works out whether additional-worker offers apply and how many
 * workers are disabled, then calls the base refresh. The overridden title and recommendation hooks
 * read those two fields. When offers apply, Refresh fills Items with every current worker followed
 * by every purchasable worker offer. It shows the next worker price only in a narrow case. When a
 * worker is disabled, OnBuyWorker sends the player to the building shop's workers tab instead of
 * the base purchase.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Shop.BlackMarket.Data;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.ViewModel;
using System;
using System.Collections.Generic;

namespace Assets.Mobile.ViewModel.Nords.Popups
{
	internal class NordsConstructionAvailabilityContext : ConstructionAvailabilityContext
	{
		/// <summary>
		/// True when any additional-worker offer is configured and not every worker is available.
		/// </summary>
		private bool _isAdditioonalWorker;

		private int _disabledCount;

		public readonly StringProperty Description = new StringProperty();

		public readonly BoolProperty HaveAdditionalWorker = new BoolProperty();

		public readonly ContextList<ConstructionWorkerItemContext> Items = new ContextList<ConstructionWorkerItemContext>();

		public NordsConstructionAvailabilityContext()
		{
		}

		protected override void Refresh(UserReadGuard user)
		{
			// Cleared first, so the list stays empty whenever no additional-worker offer applies.
			Items.Clear();

			var so = CurrentState.CurrentSceneObjectRef.Get(user);

			var isTech = so.IsTechnology;
			
			HaveAdditionalWorker.Set(user.Workers.Workers.Any(worker => worker.Until.HasValue));

			// For example, with 2 available workers and a maximum of 2 this is false even when
			// offers are configured.
			_isAdditioonalWorker = StaticData.Current.BlackMarketData.AdditionalBuildWorkersIds.Count > 0 && !(user.Workers.AvailableWorkersCount == user.Workers.MaxCount);
			_disabledCount = user.Workers.Workers.Count((WorkerInfo worker) => worker.State == WorkerInfo.WorkerState.Disabled);
			
			// Runs after both fields are set, so anything the base refresh reads from them is
			// current.
			base.Refresh(user);

			if (_isAdditioonalWorker)
			{
				Items.Set(GetItems(user));
			}

			// The price is shown only for a non-technology object, with no disabled worker and at
			// least one worker that has an Until value. In every other case it is blank.
			if (!(isTech) && (_disabledCount == 0) && HaveAdditionalWorker.Value)
			{
				// The price is looked up by the current construction worker count. A missing price
				// gives an empty string.
				var nextPrice = StaticData.Current.ConstructionData.GetWorkerNextPrice(user.ConstructionData.ConstructionWorkersCount);

				WorkerPrice.Set(nextPrice != null ? nextPrice.GoldMoney.ToString() : string.Empty);
			}
			else
			{
				WorkerPrice.Set(string.Empty);
			}			
		}

		/// <summary>
		/// Entries are yielded lazily: existing workers first, then one entry per offer id, with a
		/// null Worker and the offer's gold price as text.
		/// </summary>
		private IEnumerable<ConstructionWorkerItemContext.State> GetItems(UserReadGuard user)
		{
			foreach (WorkerInfo worker in user.Workers.Workers)
				yield return new ConstructionWorkerItemContext.State()
				{
					Worker = worker
				};

			foreach (int id in StaticData.Current.BlackMarketData.AdditionalBuildWorkersIds)
			{
				BlackMarketItem type = StaticData.Current.BlackMarketData.GetType(id);
				yield return new ConstructionWorkerItemContext.State()
				{
					Worker = null,
					AdditionalWorkerPrice = user.Shop.GetBlackMarketItemPrice(type).GoldMoney.ToString()
				};
			}
		}

		protected override WorkerInfo GetWorkerInfo(UserReadGuard user)
		{
			// Takes the first worker that is disabled, or that has an Until value and is not busy.
			// It returns null when no worker matches.
			return user.Workers.Workers.FirstOrDefault((WorkerInfo worker) =>
			{
				if (worker.State == WorkerInfo.WorkerState.Disabled)
					return true;
				return worker.Until.HasValue && !(worker.State == WorkerInfo.WorkerState.Busy);
			});
		}

		protected override void SetRecommendationText(SceneObject so, bool hasDisabledWorker)
		{
			if ((_isAdditioonalWorker))
			{
				Recommendation.SetLocalizedValue("constructionWorkerPopup-recomendationText-additionalWorker");
			}
			else
				base.SetRecommendationText(so, hasDisabledWorker);
		}
		
		protected override void SetTitleText(SceneObject so)
		{
			if ((_isAdditioonalWorker))
			{
				Title.SetLocalizedValue("constructionWorkerPopup-title-additionalWorker");
			}
			else
				Title.SetLocalizedValue(!WorkerBuyingAvailable ? "popups-constructionAvailabilityPopup-technologyTitle" : "popups-constructionAvailabilityPopup-title");

			string str = string.Empty;
			// A built building whose level is not 1, or one without local storage, gets the
			// upgrade wording. An unbuilt building, or a built level-1 building with local
			// storage, gets the construction wording. A technology uses the upgrade wording above
			// level 0. Any other object keeps the empty key.
			if (so.IsBuilding)
				str = so.IsBuilt && (so.Level != 1 || so.BuildingInfo.LocalStorage == null) ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingUpgrade" : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-buildingConstruction";
			else if (so.IsTechnology)
				str = so.Level != 0 ? "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyUpgrade" : "popups-buildingConstruction-ObjectsOfSameGroupInProgress-technologyConstruction";
			Name.Set(so.Type.Name);
			Description.SetLocalizedValue(str);
		}


		public override void OnBuyWorker()
		{
			// With a disabled worker, the method looks for an empty standard slot. If it finds
			// none, nothing happens and the popup stays open.
			if (_disabledCount > 0)
			{
				using (UserReadGuard user = AppModel.ReadUser())
				{
					var slot = Assets.Core.Model.Gameplay.Static.StaticData.Current.SlotData.Slots.FirstOrDefault((SlotInfo s) =>
					{
						bool flag;
						if (user.Sector.GetBuildingOnSlot(s.Id) == null)
						{
							if (s.KindId == SlotKindId.Standard)
							{
								flag = true;
								return flag;
							}
						}
						flag = false;
						return flag;
					});
					if (slot != null)
					{
						ClosePopup();
						AppViewModel.Forms.Open(Assets.Core.ViewModel.FormType.BuildingShopForm, new BuildingShopContext.State
						{
							SlotId = new int?(slot.Id),
							TabToOpen = BuildingShopContext.Tabs.Workers
						});
					}
				}
			}
			else
				base.OnBuyWorker();
		}
	}
}
