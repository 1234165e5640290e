/*
 * Fills a resource pack purchase popup, adding a header that names the pack's resource and amount
 * on top of the base class's info.
 */
using Assets.Core.Model.Common.Localization;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Popups;
using Assets.Core.Views.Base.Common.Misc;

namespace Assets.Mobile.ViewModel.Military.Popups
{

	public class MilitaryResourcePackBuyingContext : MiniBankBuyResPackContext
	{
		public readonly StringProperty
			Header = new StringProperty();
		
		protected override void SetInfo(UserReadGuard user)
		{
			if (CurrentState.BuyingItem == null)
				return;

			base.SetInfo(user);

			var rpd = CurrentState.BuyingItem;

			// The three checks are not exclusive, so the last positive one wins: a pack with
			// Uranium 5 and Money 100 ends with the money header showing 100. When none is
			// positive, Header keeps whatever it held before.
			if (MathHelper.IsGreaterThanZero(rpd.ResourcesData.Resources.Uranium))
				Header.Set(Localizer.Instance.Localize("popups-resourcePackBuyingPopup-header-uranium", rpd.ResourcesData.Resources.Uranium));
			if (MathHelper.IsGreaterThanZero(rpd.ResourcesData.Resources.Titanite))
				Header.Set(Localizer.Instance.Localize("popups-resourcePackBuyingPopup-header-titanite", rpd.ResourcesData.Resources.Titanite));
			if (MathHelper.IsGreaterThanZero(rpd.ResourcesData.Resources.Money))
				Header.Set(Localizer.Instance.Localize("popups-resourcePackBuyingPopup-header-money", rpd.ResourcesData.Resources.Money));
		}
	}
}
