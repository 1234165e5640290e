/*
 * View model for one unit type cell in the unit shop. Set stores the type, marks the context dirty
 * and resubscribes, and Subscribe then listens to that type's buyable changes and to user data
 * normalization. Refresh recomputes the name, category and kind info only after a type change, but
 * reads availability on every refresh. RefreshOnNormalized recounts owned units and how many the
 * user can afford.
 */
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Static;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Forms.UnitInfo;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Helpers.TroopsHelpers;

namespace Assets.Mobile.ViewModel.Base.Forms.UnitShop
{
	/// <summary>
	/// Контекст ячейки таблицы, созданный таким образом, чтобы можно было, видеть его из любого класса,
	/// выставляет значения нужных проперти для выбранного юнита, нужны для отображения в интерфесе
	/// </summary>
	public class UnitShopItemContext : RefreshableContext, ISettableContext<SceneObjectType>
	{
		public readonly StringProperty Name = new StringProperty();
		public readonly StringProperty Attack = new StringProperty();
		public readonly StringProperty Defense = new StringProperty();
		public readonly StringProperty ReconDefense = new StringProperty();
		public readonly LongProperty AvailableCount = new LongProperty();
		public readonly LongProperty HasCount = new LongProperty();

		public readonly BoolProperty IsAttackingUnit = new BoolProperty();
		public readonly BoolProperty IsDefensiveUnit = new BoolProperty();
		public readonly BoolProperty IsReconUnit = new BoolProperty();
		public readonly BoolProperty IsAvailable = new BoolProperty();
		public readonly StringProperty TypeSprite = new StringProperty();
		public readonly IntProperty TroopCategoryId = new IntProperty();
		public readonly Property<SceneObjectType> Type = new Property<SceneObjectType>();						// Тип юнита
		public readonly IntProperty TypeId = new IntProperty();

		/// <summary>
		/// Set by Set and cleared by Refresh, so the type-static values are computed once per new
		/// type instead of on every refresh.
		/// </summary>
		private bool _typeChanged;

		/// <summary>
		/// Устанавливает тип юнита
		/// </summary>
		public void Set(SceneObjectType type)
		{
			// When Type.Set returns false, nothing is marked dirty and no resubscription happens.
			if (!Type.Set(type))
			{
				return;
			}
			this.MarkAsDirtyAndResubscribe();
			_typeChanged = true;
		}

		/// <summary>
		/// Подписывается на изменения доступности этого типа
		/// </summary>
		protected override void Subscribe(UserReadGuard user)
		{
			// Without a type there is nothing to subscribe to; Refresh returns early for the same
			// reason.
			if (Type.Value == null)
			{
				return;
			}
			Subscriber.Enable(user.Buying.GetBuyingObject(Type).Buyable.OnChanged);
			this.Subscriber.EnableOnNormalized(user);
		}

		/// <summary>
		/// Выставляет значения для полей Name, TroopCategoryId, IsAttackingUnit, IsDefensiveUnit, IsReconUnit, Attack, Defense, ReconDefense, TypeSprite
		/// </summary>
		protected override void Refresh(UserReadGuard user)
		{
			if (Type.Value == null)
			{
				return;
			}
			if (_typeChanged)
			{
				Name.Set(TroopsHelper.GetTroopNameString(user, Type.Value));
				TroopCategoryId.Set((int)TroopsItemHelper.GetTroopType(Type.Value.Id));
				RefreshUnitKindInfo(user);
				_typeChanged = false;
			}
			TypeId.Set(Type.Value.Id);
			// IsAvailable is the inverse of the buyable's lock flag and is updated on each
			// refresh, together with TypeId.
			IsAvailable.Set(!user.Buying.GetBuyingObject(Type).Buyable.IsLocked);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			this.RefreshCounts(user);
		}

		/// <summary>
		/// At most one of the three kind flags is true. The matching stat string is filled and the
		/// others are left empty, and the icon follows the same priority order, with an empty id
		/// for any other kind.
		/// </summary>
		protected virtual void RefreshUnitKindInfo(UserReadGuard user)
		{
			var kind = Type.Value.TroopsInfo.KindId;

			IsAttackingUnit.Set(kind == TroopsKindId.Attacking);
			IsDefensiveUnit.Set(kind == TroopsKindId.Defensive);
			IsReconUnit.Set(kind == TroopsKindId.Recon);

			Attack.Set(IsAttackingUnit ? TroopsHelper.GetAttackString(user, Type, TroopsOwnerType.Own, true) : string.Empty);
			Defense.Set(IsDefensiveUnit ? TroopsHelper.GetDefenderString(user, Type, TroopsOwnerType.Own, true) : string.Empty);
			ReconDefense.Set(IsReconUnit ? TroopsHelper.GetReconString(user, Type, TroopsOwnerType.Own, false) : string.Empty);

			var spriteIconId = string.Empty;
			if (IsAttackingUnit)
			{
				spriteIconId = "attack_icon";
			}
			else if (IsDefensiveUnit)
			{
				spriteIconId = "defence_icon";
			}
			else if (IsReconUnit)
			{
				spriteIconId = "spy_action_icon";
			}
			TypeSprite.Set(spriteIconId);
		}

		/// <summary>
		/// Вычисляет количество имеющихся и доступных юнитов и выставляет их значения для полей HasCount, AvailableCount
		/// </summary>
		public void RefreshCounts(UserReadGuard user)
		{
			// The owned count is the user's troops of this type plus this user's troops in the
			// bunker; missing keys add 0.
			var hasTroops = user.Troops.Get().CountByType;
			var jointAttackTroopsInBunker = TroopsFilterHelper.GetFilteredTroops(user, TroopsFilterCategories.ThisUserInBunker, default(TroopsFilterHelper.FilterSettings));

			long count = hasTroops.ContainsKey(Type.Value.Id) ? hasTroops[Type.Value.Id] : 0;
			count += jointAttackTroopsInBunker.ContainsKey(Type.Value.Id) ? jointAttackTroopsInBunker[Type.Value.Id] : 0;

			HasCount.Set(count);

            Resources price = user.Shop.GetPrice(Type, 1, true);
            Resources resources = user.Resources.Raw;

			// The affordable count is the smallest ratio of held resource to unit price, taken
			// over the resources with a positive price. Resources priced at zero are skipped,
			// which also avoids dividing by zero. Example: 1000 money at 300 each and 50 gold at
			// 20 each give ratios of about 3 and 2, so AvailableCount becomes 2 after truncation.
			double calculation = double.PositiveInfinity;
			if (price.Money > 0)
			{
				calculation = resources.Money / price.Money;
			}

			double current;
			if (price.GoldMoney > 0)
			{
				current = resources.GoldMoney / price.GoldMoney;
				calculation = current < calculation ? current : calculation;
			}

			if (price.Titanite > 0)
			{
				current = resources.Titanite / price.Titanite;
				calculation = current < calculation ? current : calculation;
			}

			if (price.Uranium > 0)
			{
				current = resources.Uranium / price.Uranium;
				calculation = current < calculation ? current : calculation;
			}

			if (price.Biochips > 0)
			{
				current = resources.Biochips / price.Biochips;
				calculation = current < calculation ? current : calculation;
			}

			AvailableCount.Set((int)calculation);
		}

		/// <summary>
		/// Opens the unit info form for this cell's type.
		/// </summary>
		public void OnOpenCallback()
		{
			AppViewModel.Forms.Open(Core.ViewModel.FormType.UnitInfoForm, new UnitInfoContext.State(Type));
		}
	}
}
