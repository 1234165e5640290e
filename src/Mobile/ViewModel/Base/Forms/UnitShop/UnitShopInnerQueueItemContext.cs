/*
 * View model for one row of the unit training queue, showing an order's unit count and unit type,
 * with a callback that opens the unit info form for that type.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
	/// <summary>
	/// Контекст 1 строки таблицы тренировочной очереди юнитов
	/// </summary>
	public class UnitShopInnerQueueItemContext : SimpleContext, ISettableContext2<UserRef<TroopsOrder>>
	{
		public readonly LongProperty Count = new LongProperty();
		public readonly IntProperty UnitType = new IntProperty();
		public readonly IntProperty UnitId = new IntProperty();
		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();

		public void Set(UserReadGuard user, UserRef<TroopsOrder> orderRef)
		{
			var order = orderRef.Get(user);
			var prevOrder = OrderRef.Get(user);
			// Skips the update when the order is missing or is the same instance already shown, so
			// Count is not reset for an unchanged order.
			if (order == null || ReferenceEquals(prevOrder, order))
			{
				return;
			}
			_orderRef = orderRef;
			Count.Set(order.TotalCount);
			var objectType = StaticData.GetObjectType(order.TypeId);
			// The type-dependent properties change only when the order's type differs from the
			// current one and is found in static data.
			if (!ReferenceEquals(Type.Value, objectType) && objectType != null)
			{
				Type.Set(objectType);
				UnitType.Set((int)objectType.TroopsInfo.KindId);
				UnitId.Set(objectType.Id);
			}
		}

		private UserRef<TroopsOrder> _orderRef;
		public UserRef<TroopsOrder> OrderRef
		{
			get
			{
				return _orderRef;
			}
		}

		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(FormType.UnitInfoForm, new UnitInfoContext.State(Type.Value));
		}
	}
}
