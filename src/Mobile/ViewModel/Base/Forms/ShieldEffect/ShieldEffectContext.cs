using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay.Effects;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Helpers;
using Assets.Mobile.ViewModel.Base.Popups.BuyAndUseItemPopup;

namespace Assets.Mobile.ViewModel.Base.Forms.ShieldEffect
{
	/// <summary>
	/// The shield block of the bunker and of battle reports: which protection is meant, its text,
	/// and whether the player may put up a shield from here.
	/// </summary>
	public class ShieldEffectContext : SimpleContext
	{
		public readonly BoolProperty IsVisible = new BoolProperty();
		public readonly IntProperty EffectTypeId = new IntProperty();
		public readonly BoolProperty IsAttack = new BoolProperty();
		public readonly BoolProperty CanUse = new BoolProperty();
		public readonly BoolProperty IsShield = new BoolProperty();
		public readonly StringProperty Description = new StringProperty();

		private EffectTypeId _effectType;

		/// <summary>
		/// isShield tells a shield that protected (or protects) the sector from a block that only
		/// explains something, such as novice protection. Without a description key the
		/// protection's own description is shown.
		/// </summary>
		public void Set(EffectTypeId effectType, bool isAttack, bool canUse, bool isShield, string descriptionKey = null)
		{
			_effectType = effectType;
			IsVisible.Set(true);
			EffectTypeId.Set((int)effectType);
			IsAttack.Set(isAttack);
			CanUse.Set(canUse);
			IsShield.Set(isShield);
			Description.Set(descriptionKey != null
				? Localizer.Instance.Localize(descriptionKey)
				: ShieldHelper.GetShieldItemDescriptionText(effectType == Core.Model.Gameplay.Effects.EffectTypeId.UserFullProtection));
		}

		public void SetEmpty()
		{
			IsVisible.Set(false);
		}

		/// <summary>
		/// Offers the shields of this kind to buy or use.
		/// </summary>
		public void OnUseShield()
		{
			AppViewModel.Popups.Open(PopupType.BuyAndUseItemPopup, BuyAndUseItemParamsBuilder.Build(_effectType));
		}
	}
}
