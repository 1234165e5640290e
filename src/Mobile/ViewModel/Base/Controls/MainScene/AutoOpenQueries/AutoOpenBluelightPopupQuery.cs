/*
 * Opens the Bluelight popup when any Bluelight state has obtained bonus ids. At priority 1 it is
 * tried last in the default queue.
 */
using System.Linq;
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;
using Assets.Mobile.ViewModel.Base.Popups;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenBluelightPopupQuery : AutoOpenPopupQuery
    {
        public AutoOpenBluelightPopupQuery() : base(PopupType.BlueLightPopup, 1)
        {
        }

        protected override bool TryOpenImpl(UserReadGuard user)
        {
            // Only whether such a state exists matters. The popup is opened with a fresh, empty
            // State, not with the state found here.
            var state = user.Bluelight.States.FirstOrDefault(s => s.ObtainedBonusIds != null && s.ObtainedBonusIds.Count > 0);

            if (state == null)
                return false;

            AppViewModel.Popups.Open(PopupType.BlueLightPopup, new BlueLightPopupContext.State());

            return true;
        }
    }
}
