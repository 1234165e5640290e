/*
 * Shows whether an attack or defense power bonus effect is active for the current user while
 * troops are being sent, with its power and live remaining time. Set stores the form state and
 * order. Each refresh picks attack or defense from them and looks up the matching active effect,
 * falling back to the combined attack-and-defense effect. When one is active, normalized refreshes
 * update the countdown until its active state is gone. The bonus is hidden when the black market
 * bonus flag is off, and a click opens the buy-and-use popup for the matching effect type.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.Model.Gameplay.Common.SceneObjectTypes.Info;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.Model.Gameplay.Troops;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Mobile.ViewModel.Base.Popups;
using System;

namespace Assets.Mobile.ViewModel.Base.Forms.TroopsSending
{
	public class TroopsSendingBonusContext : RefreshableContext
	{
	    public enum EffectItemStates
	    {
            None,
            AttackEffect,
            DeffenceEffect
        }

        /// <summary>
        /// Holds an EffectItemStates value cast to int for binding.
        /// </summary>
        public readonly IntProperty EffectState = new IntProperty(); 
	    public readonly BoolProperty HasActiveEffect = new BoolProperty();
	    public readonly IntProperty BonusPower = new IntProperty();
	    public readonly StringProperty BonusTime = new StringProperty();

	    private EffectItem _effectItem;
        private TroopsSendingContext.FormStates _formState;
        private TroopsOrderId _orderId;

        public void Set(TroopsSendingContext.FormStates formState, TroopsOrderId orderId)
	    {
	        _formState = formState;
	        _orderId = orderId;
	    }

		protected override void Refresh(UserReadGuard user)
		{
			SetBonusInfo(user);
		}

		protected override void Subscribe(UserReadGuard user)
		{
			// Subscribes to the user's effect changes so the bonus can be looked up again when
			// effects start or end.
			Subscriber.Enable(user.Effect.OnEffectsChanged);
		}

		protected override void RefreshOnNormalized(UserReadGuard user)
		{
			// Periodic updates stop once no active state remains; SetBonusInfo turns them back on
			// when it finds an active effect.
			if (_effectItem?.ActiveState == null)
			{
				Subscriber.DisableOnNormalized();
				return;
			}

			// The remaining time is the effect's end minus the current server time.
			BonusTime.Set(FormatHelper.GetDateTimeString(_effectItem.ActiveState.Until - AppModel.ServerTime.UtcNow, DateFormatModes.ThreeValues));
		}

        private void SetBonusInfo(UserReadGuard user)
        {
            if (!AppModel.Settings.Features.BlackMarket.EffectAttackPowerBonusEnabled)
            {
                EffectState.Set((int)EffectItemStates.None);
                return;
            }

            var itemState = GetItemEffect(_formState, _orderId);
            EffectState.Set((int)itemState);
            // Only AttackEffect selects the attack type; None falls to the defense type here.
            var effectType = itemState == EffectItemStates.AttackEffect ? EffectTypeId.UserAttackPowerBonus : EffectTypeId.UserDefensePowerBonus;

            _effectItem = user.Effect.GetActiveEffectForCurrentUser(effectType) ??
                          user.Effect.GetActiveEffectForCurrentUser(EffectTypeId.UserAttackAndDefensePowerBonus);

            var isStateActive = _effectItem?.ActiveState != null;
            if (isStateActive)
                Subscriber.EnableOnNormalized();

            HasActiveEffect.Set(isStateActive);
            // A missing power is shown as 0, and a fractional power is truncated to an int.
            BonusPower.Set(isStateActive ? (Int32)(_effectItem.ActiveState.Power ?? 0) : 0);
        }

	    private static EffectItemStates GetItemEffect(TroopsSendingContext.FormStates formState, TroopsOrderId orderId)
	    {
	        // Form state takes priority: the first state means attack and the second means
	        // defense; any other state falls through to the order.
	        switch (formState)
	        {
                case TroopsSendingContext.FormStates.FirstState:
                    return EffectItemStates.AttackEffect;

                case TroopsSendingContext.FormStates.SecondState:
	            return EffectItemStates.DeffenceEffect;
	        }

	        switch (orderId)
	        {
	            case TroopsOrderId.Attack:
	            case TroopsOrderId.Robbery:
	            case TroopsOrderId.Occupation:
                case TroopsOrderId.Intelligence:
                    return EffectItemStates.AttackEffect;

	            case TroopsOrderId.Reinforcement:
	                return EffectItemStates.DeffenceEffect;

                default:
	                return EffectItemStates.None;
	        }
	    }

        public void OnBonusClick()
		{
		    // Any state other than AttackEffect, including None, opens the defense bonus offer.
		    var effectType = EffectState != (int)EffectItemStates.AttackEffect
                ? EffectTypeId.UserDefensePowerBonus
                : EffectTypeId.UserAttackPowerBonus;

            AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, Popups.BuyAndUseItemPopup.BuyAndUseItemParamsBuilder.Build(effectType));
        }
    }
}
