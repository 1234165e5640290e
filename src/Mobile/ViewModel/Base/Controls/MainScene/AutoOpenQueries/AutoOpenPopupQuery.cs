/*
 * Base for auto-opened popups. By default it opens Type with State through Popups and reports
 * success. Unlike forms, it has no guard limiting how many popups open in one queue build.
 */
using Assets.Core.Model;
using Assets.Core.Model.Gameplay;
using Assets.Core.ViewModel;

namespace Assets.Mobile.ViewModel.Base.Controls.MainScene.AutoOpenQueries
{
    public class AutoOpenPopupQuery : AutoOpenQuery
    {
        public readonly PopupType Type;
        public readonly object State;

        public AutoOpenPopupQuery(PopupType type, int priority = 0, object state = null) : base(priority)
        {
            Type = type;
            State = state;
        }

        protected override bool TryOpenImpl(UserReadGuard user)
        {
            AppViewModel.Popups.Open(Type, State);

            return true;
        }
    }
}
