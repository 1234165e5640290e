using System;
using Assets.Core.Model.Gameplay.Common;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Mobile.ViewModel.Base.Controls;

namespace Assets.Mobile.ViewModel.Base.Popups
{
    /// <summary>
    /// Warns that a reward overflows storage and shows what would be lost. OK reports true and
    /// Cancel false to SetChoice; closing otherwise reports nothing.
    /// </summary>
    public class CapacityAlertPopupContext : PopupContext<CapacityAlertPopupContext.State>
    {
        public class State
        {
            public bool ShowOk;
            public bool ShowCancel;
            public Resources ResourcesWillLost;
            public Action<bool> SetChoice;
        }

        public readonly BoolProperty ShowOk = new BoolProperty();
        public readonly BoolProperty ShowCancel = new BoolProperty();
        public readonly ResourcesContext ResourcesWillLost = new ResourcesContext { IsHideEmpty = true };

        protected override bool NullableState
        {
            get { return false; }
        }

        protected override void Set()
        {
            ShowOk.Set(CurrentState.ShowOk);
            ShowCancel.Set(CurrentState.ShowCancel);
            ResourcesWillLost.Set(CurrentState.ResourcesWillLost);
        }

        public void OnOkClick()
        {
            Choose(true);
        }

        public void OnCancelClick()
        {
            Choose(false);
        }

        private void Choose(bool value)
        {
            // Closed first: a choice may open a form or another popup.
            ClosePopup();
            if (CurrentState.SetChoice != null)
                CurrentState.SetChoice(value);
        }
    }
}
