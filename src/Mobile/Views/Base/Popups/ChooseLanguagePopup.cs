/*
 * Binds the language-choice popup view to ChooseLanguageContext and reports
 * PopupType.ChooseLanguagePopup as its type.
 */
using System;
using Assets.Core.ViewModel;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.Views.Base.Popups
{

    public class ChooseLanguagePopup : Popup<ChooseLanguageContext>
    {
        public override PopupType Type
        {
            get { return PopupType.ChooseLanguagePopup; }
        }
    }
}
