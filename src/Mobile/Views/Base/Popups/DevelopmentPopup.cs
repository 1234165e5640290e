/*
 * Binds the development popup view to DevelopmentPopupContext under PopupType.DevelopmentPopup.
 * The context does all the work of building the debug buttons and the server list, and this view
 * adds nothing beyond reporting its popup type.
 */
using System;
using Assets.Core.Dependencies.Advertising.Adjust;
using Assets.Core.Dependencies.Advertising.Firebase;
using Assets.Core.Dependencies.Advertising.GoogleAnalytics;
using Assets.Core.Dependencies.Build;
using Assets.Core.Dependencies.Logging;
using Assets.Core.Dependencies.Utility;
using Assets.Core.Model;
using Assets.Core.Model.Common.Advertising.Enum;
using Assets.Core.Model.Common.Errors;
using Assets.Core.Model.Gameplay.Achievements;
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Misc;
using Assets.Core.ViewModel.Common.Navigation;
using Assets.Core.Views.Base.Common;
using Assets.Mobile.ViewModel.Base.Controls;
using Assets.Mobile.ViewModel.Base.Managers;
using UnityEngine;

namespace Assets.Mobile.Views.Base.Popups
{
    public class DevelopmentPopup : Popup<DevelopmentPopupContext>
    {
        public override PopupType Type
        {
            get { return PopupType.DevelopmentPopup; }
        }
    }
}
