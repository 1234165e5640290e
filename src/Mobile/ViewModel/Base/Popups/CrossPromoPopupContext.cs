using Assets.Core.Model;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using UnityEngine;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Promotion of another game, as the cross-promotion info last received describes it. A click
    /// leaves for the promoted game's page.
    /// </summary>
    public class CrossPromoPopupContext : PopupContext
    {
        public readonly StringProperty Text = new StringProperty();
        public readonly StringProperty ImageUrl = new StringProperty();

        protected override void OnEnabled()
        {
            Text.Set(AppModel.CrossPromotion.Text);
            ImageUrl.Set(AppModel.CrossPromotion.ImageUrl);
        }

        public void OnClick()
        {
            // Read at click time; without a complete promotion the click only closes the popup.
            var promotion = AppModel.CrossPromotion;
            ClosePopup();
            if (promotion.IsActive)
                Application.OpenURL(promotion.RedirectUrl);
        }
    }
}
