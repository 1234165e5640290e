/*
 * Binds the gem-bonuses popup view to GemBonusesPopupContext and reports PopupType.GemBonusesPopup
 * as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{
    public class GemBonusesPopup : Popup<GemBonusesPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.GemBonusesPopup; }
        }
    }
}
