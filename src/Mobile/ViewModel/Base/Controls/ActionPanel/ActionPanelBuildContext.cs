/*
 * Build tab of the action panel. It keeps one item context per worker, identified by index. It
 * refreshes on worker changes, building addition and removal, building completion and upgrade
 * start. Its nearest-progress entry is the in-progress building with the least time left.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjects.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Users;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.BuildingShop;
using Assets.Mobile.ViewModel.Base.Helpers;

namespace Assets.Mobile.ViewModel.Base.Controls.ActionPanel
{
	public class ActionPanelBuildContext : BaseActionPanelTabContext
	{
		public readonly ContextList<ActionPanelBuildItemContext> Items = new ContextList<ActionPanelBuildItemContext>();

		protected override void Initialize(UserReadGuard user)
		{
			// Items are created from the worker indexes 0..n-1, not from worker objects.
			Items.Set(user.Workers.Workers.Select((item, index) => index));
		}

		protected override void Subscribe(UserReadGuard user)
		{
			base.Subscribe(user);
			Subscriber.Enable(user.Workers.OnChanged);

			Subscriber.Enable(user.Sector.OnBuildingsAdded);
			Subscriber.Enable(user.Sector.OnBuildingsRemoved);
			Subscriber.Enable(user.Sector.OnBuildingFinished);
			Subscriber.Enable(user.Sector.OnBuildingUpgradeStarted);
		}

		protected override ProgressInfo GetNearest(UserReadGuard user)
		{
			// Keeps workers whose scene object is in progress and orders them by LeftTime,
			// ascending. The default comparer sorts a null nullable value first.
			var sceneObjectInfo = user.Workers.Workers
				.Where(w => w.SceneObject != null && IsObjectInProgress(w.SceneObject.ConstructionInfo))
				.OrderBy(w => w.SceneObject.ConstructionInfo.LeftTime)
				.Select(w => w.SceneObject.ConstructionInfo)
				.FirstOrDefault();
			// Null when no worker has an object in progress.
			return sceneObjectInfo == null
				? null
				: new ConstructionProgressInfo(sceneObjectInfo);
		}

		/// <summary>
		/// Badge text is "busy/not disabled". For example, three workers with one busy and one
		/// disabled gives "1/2".
		/// </summary>
		protected override string GetBage(UserReadGuard user)
		{
			var busy = 0;
			var builder = 0;
			foreach (var worker in user.Workers.Workers)
			{
				if (worker.State == WorkerInfo.WorkerState.Busy)
					busy++;
				if (worker.State != WorkerInfo.WorkerState.Disabled)
					builder++;
			}
			return string.Format("{0}/{1}", busy, builder);
		}
	}
}
