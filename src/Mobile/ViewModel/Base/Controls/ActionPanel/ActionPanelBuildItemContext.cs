/*
 * Build-worker entry of the action panel. It supplies the parts that
 * BaseActionPanelWorkerItemContext needs: the Buildings help type, the regular worker count, extra
 * worker ids from black-market static data, the building boost command and a cached index mapper.
 * Alliance help is offered only for an existing building that the alliance reports as helpable. A
 * tap on the image opens the building shop when the worker is Ready, and the building's form when
 * it is Busy.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Help.Commands;
using Assets.Core.Model.Gameplay.Alliances.Help.Data;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Common.SceneObjects;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Shop.Commands;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Static.Data;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelBuildItemContext : BaseActionPanelWorkerItemContext
	{
		#region Props

		protected override AllianceHelpRequestTypeId? AllianceHelpRequestType
		{
			get { return AllianceHelpRequestTypeId.Buildings; }
		}

		protected override ConstructionWorkerHelper.WorkerTypes WorkerType
		{
			get { return ConstructionWorkerHelper.WorkerTypes.BuildWorker; }
		}

		private BaseWorkerIndexMapper _mapper;
		/// <summary>
		/// Set while a help request command runs, so repeated requests are dropped.
		/// </summary>
		private bool _isHelpInProgress;

		#endregion

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Workers.OnChanged);
		}

		protected override int GetRegularWorkersCount(UserReadGuard user)
		{
			return user.Workers.GetRegular();
		}

		protected override BuyBoostCmd GetBoostCmd(UserRef<SceneObject> sceneObjectRef)
		{
			return new BuyBuildingBoostCmd(sceneObjectRef);
		}

		protected override List<int> GetAdditionalWorkersIds(UserReadGuard user)
		{
			return StaticData.Current.BlackMarketData.AdditionalBuildWorkersIds;
		}

		protected override BaseWorkerIndexMapper GetWorkerMapper(UserReadGuard user)
		{
			// The mapper is created on first use and reused after that.
			return _mapper ?? (_mapper = new BaseWorkerIndexMapper(ConstructionWorkerHelper.WorkerTypes.BuildWorker));
		}

		protected override bool IsAllianceHelpAvailable(UserReadGuard user)
		{
			return !ItemRef.IsNull && user.Alliance.Help.IsBuildingHelpAvailable(ItemRef.Get(user));
		}

		private static void ShowBuildingShop(UserReadGuard user)
		{
			// Takes the first Standard slot, in static-data order, that has no building. If there
			// is none, nothing opens.
			var freeSlot = StaticData.Current.SlotData.Slots
				.FirstOrDefault(s => s.KindId == SlotKindId.Standard && user.Sector.GetBuildingOnSlot(s.Id) == null);
			if (freeSlot == null)
				return;
			AppViewModel.Forms.Open(FormType.BuildingShopForm, new BuildingShopContext.State
			{
				SlotId = freeSlot.Id,
				TabToOpen = BuildingShopContext.Tabs.RegularBuildings
			});
		}

		protected override void CreateHelpRequest(UserRef<SceneObject> itemRef)
		{
			if (itemRef.IsNull || _isHelpInProgress)
				return;

			// The constructor gets false and string.Empty as they stand.
			var helpCmd = new AddBuildingRequestAllianceHelpCmd(itemRef, false, string.Empty);
			helpCmd
				.IfStarting(cmd => _isHelpInProgress = true)
				.IfFinished(cmd => _isHelpInProgress = false)
				.Execute();
		}

		public override void OnImageClick()
		{
			// Any other state ignores the tap.
			switch (CurrentState)
			{
				case States.Ready:
					using (var readGuard = AppModel.ReadUserOrUseCurrent())
					{
						ShowBuildingShop(readGuard);
					}
					break;
				case States.Busy:
					AppViewModel.Forms.OpenBuilding(ItemRef);
					break;
			}
		}
	}
}
