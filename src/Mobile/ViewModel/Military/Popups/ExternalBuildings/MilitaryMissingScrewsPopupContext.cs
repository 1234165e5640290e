/*
 * Popup context that shows how many screws are missing and, on the map action, closes itself and
 * then the form beneath it.
 */
using Assets.Core.ViewModel;
using Assets.Core.ViewModel.Common.Contextes;
using Assets.Core.ViewModel.Common.Contextes.Core;
using Assets.Core.ViewModel.Common.Navigation;

namespace Assets.Mobile.ViewModel.Military.Popups.ExternalBuildings
{
    public class MilitaryMissingScrewsPopupContext : PopupContext<MilitaryMissingScrewsPopupContext.State>
    {
        public readonly IntProperty MissingScrewsCount = new IntProperty();

        /// <summary>
        /// With no state the property keeps whatever value it last had.
        /// </summary>
        protected override void Set()
        {
            if (CurrentState == null)
                return;
            MissingScrewsCount.Set(CurrentState.MissingScrews);
        }

        /// <summary>
        /// The popup is closed before the form so that the form close acts on the form under it.
        /// </summary>
        public void OnGoToMap()
        {
            ClosePopup();
            AppViewModel.Forms.Close();
        }

        public class State
        {
            public int MissingScrews;
        }
    }
}
