/*
 * Drives the main-scene "my items" button. Its badge counts black market items, active effects and
 * one extra for active alliance tactics effects. It is visible only when that count is positive
 * and the troops-management fluent quest is completed. SetInfo scans all effects and the alliance
 * tactics for the soonest future expiry, stores it in _time for the countdown, and sets the icon
 * of the item that expires soonest. When the normalized tick reaches _time, Set runs again to
 * recompute everything. A tap opens the items form on the active category if anything is active,
 * otherwise on the misc category.
 */
using System;
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Common.Collections;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Alliances.Tactics;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Quests;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Forms;
using Assets.Mobile.ViewModel.Base.Forms.BlackMarket;
using Assets.Mobile.ViewModel.Base.Forms.MyItems;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.Buttons
{
	public class MyItemsButtonContext: MainUiButtonContext
	{
		/// <summary>
		/// Values are icon indices stored in IconIndex; effect types without a mapping use Default.
		/// </summary>
		public enum MyItemsTypesId
		{
			Default = 0,
			MoneyConsumptionReduce = 1,
			Resources = 2,
			UserAutoMoveTroopsBunker = 3,
			UserAttackPowerBonus = 4,
			UserDefensePowerBonus = 5,
			UserFullProtection = 6,
			UserProtectionIntelligence = 7,
			UserAttackAndDefensePowerBonus = 8,
			TacticsEffects = 9
		}

		/// <summary>
		/// Soonest future expiry seen so far; null when nothing qualifies, which leaves the timer
		/// empty.
		/// </summary>
		private DateTime? _time;

		public MyItemsButtonContext()
		{
		}

		public override void Set(UserReadGuard user)
		{
			base.Set(user);
			Amount.Set(GetAllItemsCount(user));
			SetInfo(user);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			base.RefreshOnNormalized(user);
			// When the tracked expiry has arrived, a full Set recomputes the count, the
			// visibility, the next expiry and the icon.
			if (_time != null && _time <= AppModel.ServerTime.UtcNow)
			{
				Set(user);
			}
		}

		protected override bool GetVisibility(UserReadGuard user)
		{
			return GetAllItemsCount(user) > 0
				&& user.Quests.CompletedFluentQuests.Contains(FluentQuestId.TroopsManagment);
		}

		protected override string GetTimerText(UserReadGuard user)
		{
			return GetTime(_time - AppModel.ServerTime.UtcNow);
		}

		/// <summary>
		/// The icon changes only when this effect's end becomes the new soonest expiry.
		/// </summary>
		private void TrySetInfo(EffectItem effectItem, ref int iconId)
		{
			if(effectItem == null || effectItem.ActiveState == null)
				return;
			if(TrySetInfo(effectItem.ActiveState.Until))
				iconId = (Int32)GetTypeId(effectItem);
		}

		private void TrySetBonusInfo(UserReadGuard user, ref int iconId)
		{
			// Tactics effects are ignored when the user has no alliance or is a trial member.
			if(!user.Alliance.HasAlliance || user.Alliance.UserIsTrial)
				return;

			var effects = user.Alliance.Tactics.GetActiveEffects(user.Alliance.Id);

			if(effects.IsNullOrEmpty())
				return;

			// Takes the latest-ending tactics effect that is still in the future, then competes
			// with the effects on that end time.
			var effect = effects.OrderByDescending(x => x.ToTime).FirstOrDefault(x => x.ToTime > AppModel.ServerTime.UtcNow);

			if(effect == null)
				return;

			if(TrySetInfo(effect.ToTime))
				iconId = (Int32)MyItemsTypesId.TacticsEffects;
		}

		private bool TrySetInfo(DateTime time)
		{
			var result = IsAvailableTime(time);
			if(result)
				_time = time;
			return result;
		}

		/// <summary>
		/// Accepts a future time that is not later than the current _time, so _time ends at the
		/// minimum. With ends at now+2h then now+30m, _time ends at now+30m with that item's icon.
		/// On equal times, the later candidate takes the icon.
		/// </summary>
		private Boolean IsAvailableTime(DateTime time)
		{
			if(time < AppModel.ServerTime.UtcNow)
				return false;

			return _time == null || time <= _time.Value;
		}

		protected virtual int GetAllItemsCount(UserReadGuard user)
		{
			return user.BlackMarket.GetAllItemsCount() + GetActiveItemsCount(user);
		}

		private static int GetActiveItemsCount(UserReadGuard user)
		{
			return user.Effect.GetAllActiveEffects(false).Count() + GetTacticsEffectsCount(user);
		}

		private static int GetTacticsEffectsCount(UserReadGuard user)
		{
			if(!user.Alliance.HasAlliance)
				return 0;
			// All active tactics effects together add at most one to the count.
			return (Int32)(user.Alliance.Tactics.GetActiveEffects(user.Alliance.Id).IsNullOrEmpty() ? 0 : 1);
		}

		private void SetInfo(UserReadGuard user)
		{
			var iconId = 0;
			// _time is cleared before the scan, so an expiry already past does not block newer
			// candidates.
			_time = null;
			foreach(var effectItem in user.Effect.GetAllEffects(false))
			{
				this.TrySetInfo(effectItem, ref iconId);
			}
			TrySetBonusInfo(user, ref iconId);
			IconIndex.Set(iconId);
		}

		private static MyItemsTypesId GetTypeId(EffectItem effectItem)
		{
			if(effectItem == null)
				return MyItemsTypesId.Default;
			switch(effectItem.TypeId)
			{
				case EffectTypeId.MoneyConsumptionReduce:
					return MyItemsTypesId.MoneyConsumptionReduce;
				case EffectTypeId.UraniumMiningBoost:
				case EffectTypeId.TitaniteMiningBoost:
				case EffectTypeId.MoneyMiningBoost:
					return MyItemsTypesId.Resources;
				case EffectTypeId.UserAutoMoveTroopsBunker:
					return MyItemsTypesId.UserAutoMoveTroopsBunker;
				case EffectTypeId.UserAttackPowerBonus:
					return MyItemsTypesId.UserAttackPowerBonus;
				case EffectTypeId.UserDefensePowerBonus:
					return MyItemsTypesId.UserDefensePowerBonus;
				case EffectTypeId.UserFullProtection:
					return MyItemsTypesId.UserFullProtection;
				case EffectTypeId.UserProtectionIntelligence:
					return MyItemsTypesId.UserProtectionIntelligence;
				case EffectTypeId.UserAttackAndDefensePowerBonus:
					return MyItemsTypesId.UserAttackAndDefensePowerBonus;
			}
			return MyItemsTypesId.Default;
		}

		public override void OnClick()
		{
			Boolean isActive;

			using(var user = AppModel.ReadUser())
				isActive = GetActiveItemsCount(user) > 0;

			// Active effects or tactics lead to the active-items category; otherwise the
			// misc-items category opens.
			AppViewModel.Forms.Open(Core.ViewModel.FormType.MyItemsForm, new MyItemsBaseContext.State(isActive ? Categories.ActiveItems : Categories.MiscItems));
		}
	}
}
