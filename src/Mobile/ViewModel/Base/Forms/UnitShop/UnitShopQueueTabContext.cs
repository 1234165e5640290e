/*
 * A unit shop tab that holds one queue block per troop group and reports whether all the blocks
 * are idle. Initialize creates five blocks, each with a fixed group and title key. Subscribe
 * listens for troop and order changes, and Refresh then recomputes IsEmptyQueue by asking the
 * factory for each block's current order.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Contextes.Tabs;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
	public class UnitShopQueueTabContext : ConstantTabContext<UnitShopBaseContext.Tab>
	{
		public readonly ContextList<UnitShopQueueItemContext> Queues = new ContextList<UnitShopQueueItemContext>();
		public readonly BoolProperty IsEmptyQueue = new BoolProperty();

		public override UnitShopBaseContext.Tab Data { get { return UnitShopBaseContext.Tab.Queue; } }

		protected override void Initialize(UserReadGuard user)
		{
			// Five blocks are created in this order. The fifth uses the Infantry2 group under the
			// intelligence title key.
			Queues.Set(new[] 
			{
				new UnitShopQueueItemContext.State 
				{
					TroopsGroupId = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry,
					NameKey = "forms-unitShop-queueTab-infantryBlock",
				},
				new UnitShopQueueItemContext.State 
				{
					TroopsGroupId = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Armoured,
					NameKey = "forms-unitShop-queueTab-armouredBlock",
				},
				new UnitShopQueueItemContext.State 
				{
					TroopsGroupId = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Artillery,
					NameKey = "forms-unitShop-queueTab-artilleryBlock",
				},
				new UnitShopQueueItemContext.State 
				{
					TroopsGroupId = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Aerospace,
					NameKey = "forms-unitShop-queueTab-aerospaceBlock",
				}, 
				new UnitShopQueueItemContext.State 
				{
					TroopsGroupId = Core.Model.Gameplay.Common.SceneObjectTypes.Info.TroopsGroupId.Infantry2,
					NameKey = "forms-unitShop-queueTab-intelligenceBlock",
				}
			});
		}

		protected override void Subscribe(UserReadGuard user)
		{
			Subscriber.Enable(user.Troops.OnTroopsChanged);
			Subscriber.Enable(user.Troops.Factory.OnTroopsOrderChanged);
		}

		protected override void Refresh(UserReadGuard user)
		{
			IsEmptyQueue.Set(IsEmpty(user));
		}

		/// <summary>
		/// Returns false at the first block whose group has a current order. An empty Queues list
		/// counts as empty.
		/// </summary>
		private bool IsEmpty(UserReadGuard user)
		{
			foreach (var queue in Queues)
			{
				if (user.Troops.Factory.GetCurrentOrder(queue.TroopsGroupId) != null)
				{
					return false;
				}
			}
			return true;
		}
	}
}
